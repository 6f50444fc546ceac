// Stand-in for SimpleJSON's JSONNode: the members that PieGraphMfssvepValidate reads. Nothing here
// builds one.
namespace SimpleJSON
{
    public abstract class JSONNode
    {
        public abstract JSONNode this[string key] { get; }

        public abstract JSONNode this[int index] { get; }

        public abstract int Count { get; }

        public abstract string Value { get; }

        public static implicit operator string(JSONNode node)
        {
            return node.Value;
        }
    }
}
