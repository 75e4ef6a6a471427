using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Project;
using Ixmebex.KnxPanel.ViewModel;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// A datapoint type or subtype offered for one communication object.
    /// </summary>
    public class DataPointWrapper : ViewModelBase
    {
        private readonly ComObjectInstanceRef _comObject;
        private readonly DomObject _datapointType;

        public DataPointWrapper(ComObjectInstanceRef comObject, DomObject datapointType)
        {
            _comObject = comObject;
            _datapointType = datapointType;
        }

        public string Id => _datapointType.Id;

        /// <summary>
        /// True when the type's size in bits equals the object's; a subtype has its parent's size.
        /// </summary>
        public bool HasCorrectLength
        {
            get
            {
                var dpt = _datapointType as DatapointType ?? ((DatapointSubtype)_datapointType).DatapointType;
                return dpt.SizeInBit == _comObject.ComObjectRef.SizeInBit;
            }
        }
    }
}
