using System.Collections;

namespace App.Networking
{
    internal class ObjectList : ArrayList
    {
        internal int GetCount()
        {
            return Count;
        }

        internal object h(int index)
        {
            return this[index];
        }

        internal object F(int index)
        {
            return this[index];
        }

        internal void E(int index)
        {
            RemoveAt(index);
        }

        internal void y(object item)
        {
            Add(item);
        }
    }
}
