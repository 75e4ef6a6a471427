// Stand-in for ETS's SDK (Knx.Ets.Sdk): ETS is the host program and no registry serves it. It
// records no undo steps.
using System;

namespace Knx.Ets.Sdk.UndoRedo
{
    public class UndoManager
    {
        public Marker OpenMarker(string name)
        {
            return new Marker();
        }
    }

    public class Marker : IDisposable
    {
        public void Commit()
        {
        }

        public void Discard()
        {
        }

        public void Dispose()
        {
        }
    }
}
