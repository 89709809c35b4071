using Flit;

namespace FluxTester;

[TestFixture(17, "Bend Cell tests", Module = "Bend cell")]
internal partial class BendCell
{
}
