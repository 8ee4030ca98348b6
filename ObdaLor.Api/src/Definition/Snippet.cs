/*
 * The generic helper For returns exactly the value passed in, typed as that value.
 */
using System;

namespace ObdaLor.Api.Definition
{
    public static class Snippet
    {
        public static T For<T>(T value)
        {
            return value;

        }
        public static void ForAction(Action action)
        {
        }
        public static void SilentForAction(Action action)
        {
        }
    }
}
