/*
 * Has an empty constructor and an empty Dispose, and keeps no state.
 */
using System;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    public class FastbootAdapter : IDisposable
    {
        public FastbootAdapter()
        {
        }

        public void Dispose()
        {
        }
    }
}
