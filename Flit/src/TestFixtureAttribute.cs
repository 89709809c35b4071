/*
 * Marks a class as a test fixture, holding an id and name fixed at construction plus a skip flag,
 * skip reason, module and subsystem that can be set as named arguments where the attribute is
 * applied.
 */
using System;

namespace Flit
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TestFixtureAttribute : Attribute
    {
        public TestFixtureAttribute(int id, string name)
        {
            mId = id;
            mName = name;
        }

        public int      Id      { get { return mId; } }
        public string   Name    { get { return mName; } }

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

        /// <summary>
        /// Module, Subsystem and SkipReason stay null unless a named argument sets them.
        /// </summary>
        public string Module
        { 
            get { return mModule; } 
            set { mModule = value; }
        }

        public string Subsystem
        {
            get { return mSubsystem; }
            set { mSubsystem = value; }
        }

        private readonly int    mId;
        private readonly string mName;
        private          bool   mSkip;
        private          string mSkipReason;
        private          string mModule;
        private          string mSubsystem;
    }
}
