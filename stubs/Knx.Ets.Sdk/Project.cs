// Stand-in for ETS's SDK (Knx.Ets.Sdk): ETS is the host program and no registry serves it. Plain
// data holders that the host fills.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.UndoRedo;

namespace Knx.Ets.Sdk.Project
{
    public class Project
    {
        public string Name { get; set; }
        public ProjectRoot Root { get; set; }
        public Installation DefaultInstallation { get; } = new Installation();
        public UndoManager UndoManager { get; } = new UndoManager();
    }

    public class ProjectRoot
    {
        public KnxMasterData KnxMasterData { get; } = new KnxMasterData();
        public CultureInfo ProductLanguage { get; set; }
    }

    public class Installation
    {
        public List<BuildingPart> Buildings { get; } = new List<BuildingPart>();
    }

    public class BuildingPart
    {
        public string Name { get; set; }
        public List<BuildingPart> BuildingParts { get; } = new List<BuildingPart>();
    }

    public class Device : INotifyPropertyChanged
    {
        private CompletionStatus _completionStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<ParameterInstanceRef> ParameterInstanceRefs { get; } = new List<ParameterInstanceRef>();
        public List<ComObjectInstanceRef> ActiveComObjectInstanceRefs { get; } = new List<ComObjectInstanceRef>();
        public DeviceBinaryDataCollection BinaryDatas { get; } = new DeviceBinaryDataCollection();
        public ProjectRoot Root { get; set; }
        public Project ParentProject { get; set; }
        public ushort? IndividualAddress { get; set; }
        public ushort? Address { get; set; }
        public string IndividualAddressString { get; set; }
        public string Name { get; set; }
        public BuildingPart Building { get; set; }

        public CompletionStatus CompletionStatus
        {
            get { return _completionStatus; }
            set
            {
                if (_completionStatus != value)
                {
                    _completionStatus = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CompletionStatus"));
                }
            }
        }

        public override string ToString()
        {
            return IndividualAddressString + " " + Name;
        }
    }

    public class DeviceBinaryDataCollection : List<DeviceBinaryData>
    {
        public DeviceBinaryData Add(string name)
        {
            var data = new DeviceBinaryData { Name = name };
            Add(data);
            return data;
        }
    }

    public class DeviceBinaryData
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }

    public class ParameterInstanceRef
    {
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public object Value { get; set; }
        public ParameterRef ParameterRef { get; set; }
    }

    public class ComObjectInstanceRef
    {
        public uint Number { get; set; }
        public string ChannelId { get; set; }
        public string Text { get; set; }
        public string FunctionText { get; set; }
        public DatapointTypeCollection DatapointTypes { get; } = new DatapointTypeCollection();
        public List<Connector> Connectors { get; } = new List<Connector>();
        public bool CommunicationFlag { get; set; }
        public bool ReadFlag { get; set; }
        public bool WriteFlag { get; set; }
        public bool UpdateFlag { get; set; }
        public bool TransmitFlag { get; set; }
        public ComObjectRef ComObjectRef { get; set; }

        public void Unlink(List<GroupAddress> groupAddresses)
        {
            Connectors.RemoveAll(c => groupAddresses.Contains(c.GroupAddress));
        }
    }

    public class DatapointTypeCollection : List<DomObject>
    {
        public void AddDatapointType(DatapointType datapointType)
        {
            Add(datapointType);
        }

        public void AddDatapointSubType(DatapointSubtype datapointSubtype)
        {
            Add(datapointSubtype);
        }
    }

    public class Connector
    {
        public GroupAddress GroupAddress { get; set; }
    }

    public class GroupAddress
    {
        public string Address { get; set; }

        public override string ToString()
        {
            return Address;
        }
    }
}
