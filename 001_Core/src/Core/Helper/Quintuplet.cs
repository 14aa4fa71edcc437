/*
 * A generic holder for five values of independent types; the constructor sets them in order, First
 * through Fifth, and each stays settable.
 */
namespace Core.Helper
{
    public class Quintuplet<A, B, C, D, E>
    {
        public A First { get; set; }
        public B Second { get; set; }
        public C Third { get; set; }
        public D Fourth { get; set; }
        public E Fifth { get; set; }

        public Quintuplet(A a, B b, C c, D d, E e)
        {
            First = a;
            Second = b;
            Third = c;
            Fourth = d;
            Fifth = e;
        }
    }
}
