// Stand-in for ETS's SDK (Knx.Ets.Sdk): ETS is the host program and no registry serves it.
using System.Collections.Generic;

namespace Knx.Ets.Sdk.MasterData
{
    public class KnxMasterData
    {
        public List<DatapointType> DatapointTypes { get; } = new List<DatapointType>();
    }

    public class DatapointType : DomObject
    {
        public uint SizeInBit { get; set; }
        public List<DatapointSubtype> DatapointSubtypes { get; } = new List<DatapointSubtype>();
    }

    public class DatapointSubtype : DomObject
    {
        public DatapointType DatapointType { get; set; }
    }
}
