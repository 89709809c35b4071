/*
 * Marks a method as a test, holding an id and name fixed at construction, a settable TestType,
 * skip flag and skip reason, and the source location where the attribute is applied.
 */
using System;
using System.Runtime.CompilerServices;

namespace Flit
{
    [AttributeUsage (AttributeTargets.Method)]
    public class TestAttribute : Attribute
    {
        /// <summary>
        /// The caller-info attributes make the compiler fill in the file path and line number of
        /// the place where the attribute is applied, so usages normally give only id and name.
        /// </summary>
        public TestAttribute (
            int id, 
            string name, 
            [CallerFilePath] string filepath = "", 
            [CallerLineNumber] int linenumber = 0
        ) {
            mName       = name;
            mId         = id;
            mFilePath   = filepath;
            mLineNumber = linenumber;
        }

        public int      Id      { get { return mId; } }
        public string   Name    { get { return mName; } }

        public TestType Type;

        public bool Skip 
        { 
            get { return mSkip; } 
            set { mSkip = value; }
        }

        public string SkipReason
        { 
            get => mSkipReason; 
            set { mSkipReason = value; }
        }

        public string FilePath => mFilePath;
        public int    LineNumber => mLineNumber;
       
        private readonly int    mId;
        private readonly string mName;

        private         bool    mSkip;
        private         string  mSkipReason;

        private         string  mFilePath;
        private         int     mLineNumber;
    }
}
