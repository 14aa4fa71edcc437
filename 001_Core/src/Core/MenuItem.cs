/*
 * An immutable menu entry with an id and a display label, both set in the constructor.
 */
namespace Core
{
    public class MenuItem
    {
        public string Id { get; private set; }
        public string Label { get; private set; }

        public MenuItem(string id, string label) {
            Id = id;
            Label = label;
        }
    }
}
