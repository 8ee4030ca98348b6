/*
 * An untyped ArrayList under this part's own name, adding nothing.
 */
using System.Collections;

namespace App.Networking
{
    internal class ObjectList : ArrayList
    {
    }
}
