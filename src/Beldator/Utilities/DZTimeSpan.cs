/*
 * Stores a message and the starting Environment.TickCount on construction; Dispose performs no
 * work.
 */
using System;

namespace Beldator.Utilities
{
    public class DZTimeSpan : IDisposable
    {
        protected Int32 startTick = 0;
        protected String message = "";

        public DZTimeSpan(String msg)
        {
            message = msg;
            startTick = Environment.TickCount;
        }

        public void Dispose()
        {
        }
    }
}
