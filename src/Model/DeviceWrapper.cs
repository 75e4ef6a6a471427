/*
 * Wraps a Device from the Knx.Ets.Sdk library for WPF binding and bulk edits. The constructor
 * builds two collection views over the device: one shows only active parameter instances, the
 * other groups active communication objects by channel and sorts them by number. Moving the
 * current item in the second view rebuilds DatapointTypes, which wraps every master-data type and
 * subtype and hides entries failing HasCorrectLength. Device CompletionStatus changes are
 * forwarded as property notifications. The remaining methods read and write parameters, binary
 * data and communication-object settings, taking the dictionaries that ComObjectsToRelease
 * produces.
 */
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Knx.Ets.Common.Types.Enumerations;
using Ixmebex.KnxPanel.ViewModel;
using static Ixmebex.KnxPanel.Model.Utils;

namespace Ixmebex.KnxPanel.Model
{
    public class DeviceWrapper : AsyncViewModelBase
    {
        private readonly Device _device;
        private readonly CollectionViewSource _parameterRefViewSource;
        private readonly CollectionViewSource _comObjectSource;
        /// <summary>
        /// Owned by this wrapper: a replaced set is disposed in the DatapointTypes setter and the
        /// last one in Dispose.
        /// </summary>
        private IEnumerable<DataPointWrapper> _dataPointTypes;

        private Dispatcher _dispatcher;
        private Logger _logger;

        public DeviceWrapper(Device device, Logger logger)
        {
            _logger = logger;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _device = device;
            _device.PropertyChanged += DeviceOnPropertyChanged;

            _parameterRefViewSource = new CollectionViewSource();
            _parameterRefViewSource.Source = _device.ParameterInstanceRefs;
            _parameterRefViewSource.Filter += OnParameterRefViewSourceOnFilter;

            _comObjectSource = new CollectionViewSource();
            _comObjectSource.Source = _device.ActiveComObjectInstanceRefs;
            // Grouping by ChannelId and sorting by Number change only the view's order, not the
            // device's collection.
            _comObjectSource.GroupDescriptions.Add(new PropertyGroupDescription("ChannelId"));
            _comObjectSource.SortDescriptions.Add(new SortDescription("Number", ListSortDirection.Ascending));
            _comObjectSource.View.CurrentChanged += ActiveComObjectRefChanged;
            // Called once directly so DatapointTypes is filled for the view's initial current
            // item, since CurrentChanged only fires on later moves.
            ActiveComObjectRefChanged(_comObjectSource.View, EventArgs.Empty);
        }

        /// <summary>
        /// Both properties are computed from the device's CompletionStatus, so one change there is
        /// announced for each of them.
        /// </summary>
        private void DeviceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "CompletionStatus")
            {
                OnPropertyChanged("CompletionStatus");
                OnPropertyChanged("OverwriteCustomerAdjustableParameters");
            }
        }

        /// <summary>
        /// Runs on each move of the current communication object. When nothing is current, or the
        /// item is not a ComObjectInstanceRef, the previous list is kept.
        /// </summary>
        private void ActiveComObjectRefChanged(object sender, EventArgs eventArgs)
        {
            var coInstance = ActiveComObjects.CurrentItem as ComObjectInstanceRef;
            if (null != coInstance)
            {
                // Every master-data type and its subtypes are wrapped against the current object;
                // assigning the property disposes the wrappers of the previous object.
                DatapointTypes =
                    _device.Root.KnxMasterData.DatapointTypes
                        .SelectMany(GetDataPointTypes)
                        .Select(dpst => new DataPointWrapper(coInstance, dpst)).ToList();

                // The filter is placed on the default view of the new list, so bindings to
                // DatapointTypes see only entries whose HasCorrectLength is true.
                CollectionViewSource.GetDefaultView(DatapointTypes).Filter = o => ((DataPointWrapper)o).HasCorrectLength;
            }
        }

        /// <summary>
        /// Yields the type before its subtypes, so in the flattened list each type stands just
        /// ahead of its own subtypes.
        /// </summary>
        private IEnumerable<DomObject> GetDataPointTypes(DatapointType dpt)
        {
            yield return dpt;
            foreach (DatapointSubtype item in dpt.DatapointSubtypes)
            {
                yield return item;
            }
        }


        public string DisplayName
        {
            get
            {
                if (null == _device)
                    return string.Empty;
                return _device.ToString();
            }
        }

        public CompletionStatus CompletionStatus
        {
            get
            {
                if (null == _device)
                    return CompletionStatus.Undefined;
                return _device.CompletionStatus;
            }
            // Writes straight to the device and raises nothing itself; notifications reach
            // bindings only through DeviceOnPropertyChanged.
            set
            {
                _device.CompletionStatus = value;
            }
        }

        /// <summary>
        /// The getter returns true unless the status is Locked or Accepted. Setting true moves
        /// Locked or Accepted to Editing and leaves other states alone; setting false always moves
        /// to Accepted. For example, Locked followed by true gives Editing, and the getter then
        /// returns true.
        /// </summary>
        public bool OverwriteCustomerAdjustableParameters
        {
            get
            {
                return CompletionStatus != CompletionStatus.Locked && CompletionStatus != CompletionStatus.Accepted;
            }
            set
            {
                if (value)
                {
                    if (CompletionStatus == CompletionStatus.Locked)
                    {
                        CompletionStatus = CompletionStatus.Editing;
                    }
                    else if (CompletionStatus == CompletionStatus.Accepted)
                    {
                        CompletionStatus = CompletionStatus.Editing;
                    }
                }
                else
                {
                    CompletionStatus = CompletionStatus.Accepted;
                }

                OnPropertyChanged("OverwriteCustomerAdjustableParameters");
            }
        }

        /// <summary>
        /// Only parameter instances whose IsActive is true pass into the ParameterRef view.
        /// </summary>
        private void OnParameterRefViewSourceOnFilter(object sender, FilterEventArgs args)
        {
            args.Accepted = ((ParameterInstanceRef)args.Item).IsActive;
        }

        public ICollectionView ParameterRef
        {
            get
            {
                if (null == _parameterRefViewSource)
                    return null;
                return _parameterRefViewSource.View;
            }
        }

        public ICollectionView ActiveComObjects
        {
            get
            {
                if (null == _comObjectSource)
                    return null;
                return _comObjectSource.View;
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing. Any other assignment disposes every wrapper of
        /// the old list first, so a list's items must not still be in use elsewhere when it is
        /// replaced.
        /// </summary>
        public IEnumerable<DataPointWrapper> DatapointTypes
        {
            get { return _dataPointTypes; }
            set
            {
                if (_dataPointTypes != value)
                {
                    if (null != _dataPointTypes)
                    {
                        foreach (var dataPointType in _dataPointTypes)
                        {
                            dataPointType.Dispose();
                        }
                    }

                    _dataPointTypes = value;
                    OnPropertyChanged("DatapointTypes");
                }
            }
        }

        /// <summary>
        /// Undoes the three subscriptions made in the constructor, then disposes the current
        /// wrappers by setting DatapointTypes to null, which also raises a change notification.
        /// </summary>
        public override void Dispose()
        {
            _comObjectSource.View.CurrentChanged -= ActiveComObjectRefChanged;
            _parameterRefViewSource.Filter -= OnParameterRefViewSourceOnFilter;
            _device.PropertyChanged -= DeviceOnPropertyChanged;
            DatapointTypes = null;
            base.Dispose();
        }

        /// <summary>
        /// Matches each key against the unique part of the device's parameter instance ids, then
        /// writes the value according to the parameter type. Signed numbers reinterpret the uint
        /// bits, e.g. 4294967295 becomes -1; unsigned numbers and restrictions take the value as
        /// is. Unknown keys and unsupported types are logged and skipped, and an exception on one
        /// item is logged without stopping the others.
        /// </summary>
        public void SetParameterValues(Dictionary<string, uint> parameterRefId2Value)
        {
            // Built outside the per-item try, so two ids with the same unique part make
            // ToDictionary throw before any value is set.
            var pk2ParameterInstanceRefs = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>().ToDictionary(d => GetParameterRefUniquePart(d.Id));
            foreach (var item in parameterRefId2Value)
            {
                try
                {
                    
                    pk2ParameterInstanceRefs.TryGetValue(item.Key, out var pir);
                    if (pir != null)
                    {
                        var parameterType = pir.ParameterRef.Parameter.ParameterType;
                        if (parameterType is ParameterTypeNumber)
                        {
                            var theParameter = (ParameterTypeNumber)parameterType;
                            if (theParameter.NumberType == NumberTypes.Signed)
                            {
                                int ival = unchecked((int)item.Value);
                                _logger?.DebugFormat("Parameter {0} with ParameterTypeNumber is set to {1}", item.Key, ival);
                                // Writes only when the value is unset or actually differs.
                                if (pir.Value == null || Convert.ToInt32(pir.Value) != ival)
                                {
                                    pir.Value = ival;
                                }
                            }
                            else if (theParameter.NumberType == NumberTypes.Unsigned)
                            {
                                uint uval = Convert.ToUInt32(item.Value);
                                _logger?.DebugFormat("Parameter {0} with ParameterTypeNumber is set to {1}", item.Key, uval);
                                if (pir.Value == null || Convert.ToUInt32(pir.Value) != uval)
                                {
                                    pir.Value = uval;
                                }
                            }
                        }
                        else if (parameterType is ParameterTypeRestriction)
                        {

                            uint uval = Convert.ToUInt32(item.Value);
                            _logger?.DebugFormat("Parameter {0} with ParameterTypeRestriction is set to {1}", item.Key, uval);
                            if (pir.Value == null || Convert.ToUInt32(pir.Value) != uval)
                            {
                                pir.Value = uval;
                            }
                        }
                        else
                        {
                            _logger?.WarnFormat("ParameterType {0} not supported", parameterType);
                        }
                    }
                    else
                    {
                        _logger?.WarnFormat("Parameter {0} no found", item.Key);
                    }
                }
                catch (Exception exc)
                {
                    _logger?.ErrorFormat("Parameter {0} error setting value {1}: {2}", item.Key, item.Value, exc);
                }
            }
        }



        /// <summary>
        /// Matches by id suffix and takes the first hit, so the suffix must be specific enough to
        /// single out one parameter; no match leaves the device unchanged.
        /// </summary>
        public void SetParameterBlobValue(string parameterRefId, byte[] blobArray)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>().FirstOrDefault(d => d.Id.EndsWith(parameterRefId));
            if (parameterInstanceRef != null)
            {
                parameterInstanceRef.Value = blobArray;
            }
        }


        /// <summary>
        /// Returns null when no parameter matches, when its value is unset, or when the value is
        /// not a byte array.
        /// </summary>
        public byte[] GetParameterBlobValue(string parameterRefId)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>().FirstOrDefault(d => d.Id.EndsWith(parameterRefId));
            if (parameterInstanceRef != null && parameterInstanceRef.Value != null)
            {
                return parameterInstanceRef.Value as byte[];
            }

            return null;
        }

        /// <summary>
        /// Unlike the blob getter, a missing or unset parameter throws here, and Convert.ToUInt32
        /// also throws on a negative or non-numeric value.
        /// </summary>
        public uint GetParameterValue(string parameterRefId)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>().FirstOrDefault(d => d.Id.EndsWith(parameterRefId));
            if (parameterInstanceRef != null && parameterInstanceRef.Value != null)
            {
                return Convert.ToUInt32(parameterInstanceRef.Value);
            }

            throw new Exception("Parameter not active");
        }




        /// <summary>
        /// Entries are applied only when their number matches an active communication object; all
        /// others are skipped without logging. The text is always set, but type, flags and function
        /// text change only for a non-zero type number, even when that type is missing from master
        /// data.
        /// </summary>
        public void UpdateCommunicationObjects(Dictionary<uint, ComObjectInfo> number2ComObjectInfo)
        {
            // Two active objects sharing a number would make ToDictionary throw before anything is
            // updated.
            var numberComObjectToProcess = _device.ActiveComObjectInstanceRefs.Cast<ComObjectInstanceRef>().ToDictionary( d => d.Number);
            foreach (var item in number2ComObjectInfo)
            {    
                if (numberComObjectToProcess.TryGetValue(item.Key, out var coiref))
                {
                    ComObjectInfo comInfo = item.Value;

                    coiref.Text = comInfo.Name;

                    if (comInfo.DptNumber != 0)
                    {
                        string dptId = $"DPT-{comInfo.DptNumber}";
                        // Ids are compared case-insensitively, so type 9 matches "DPT-9" in any
                        // casing.
                        var dpt = _device.ParentProject.Root.KnxMasterData.DatapointTypes.Cast<DatapointType>().FirstOrDefault(d => d.Id.Equals(dptId, StringComparison.OrdinalIgnoreCase));
                        if (dpt == null)
                        {
                            _logger?.ErrorFormat("Datapoint type with {0}: not found.", dptId);
                        }
                        else
                        {
                            if (comInfo.DpstNumber.HasValue)
                            {
                                string dpstId = $"DPST-{comInfo.DptNumber}-{comInfo.DpstNumber}";
                                var dpst = dpt.DatapointSubtypes.Cast<DatapointSubtype>().FirstOrDefault(d => d.Id.Equals(dpstId, StringComparison.OrdinalIgnoreCase));
                                if (dpst == null)
                                {
                                    _logger?.ErrorFormat("Datapoint subtype with {0}: not found.", dpstId);
                                }
                                else if (!coiref.DatapointTypes.Any(d => d.Id == dpstId))
                                {
                                    var links = new List<GroupAddress>();
                                    foreach (Connector item1 in coiref.Connectors)
                                    {
                                        links.Add(item1.GroupAddress);
                                    }
                                    if (links.Any())
                                    {
                                        coiref.Unlink(links);
                                    }

                                    coiref.DatapointTypes.Clear();
                                    coiref.DatapointTypes.AddDatapointSubType(dpst);
                                    
                                    _logger?.DebugFormat("Object#{0} {1}: Set Datapoint subtype {2}", item.Key, comInfo.Name, dpstId);
                                }
                            }
                            else
                            {
                                // Same unlinking rule as for subtypes, applied when only a main
                                // type is given.
                                if (!coiref.DatapointTypes.Any(d => d.Id == dptId))
                                {
                                    var links = new List<GroupAddress>();
                                    foreach (Connector item1 in coiref.Connectors)
                                    {
                                        links.Add(item1.GroupAddress);
                                    }
                                    if (links.Any())
                                    {
                                        coiref.Unlink(links);
                                    }

                                    coiref.DatapointTypes.Clear();
                                    coiref.DatapointTypes.AddDatapointType(dpt);
                                    _logger?.DebugFormat("Object#{0} {1}: Set Datapoint type {2}", item.Key, comInfo.Name, dptId);
                                }
                            }
                        }

                        // Null or empty flags keep the current settings. Otherwise each flag is on
                        // exactly when its letter appears, so "CWTU" clears Read.
                        if (!string.IsNullOrEmpty(comInfo.Flags))
                        {
                            coiref.CommunicationFlag = comInfo.Flags.Contains("C");
                            coiref.ReadFlag = comInfo.Flags.Contains("R");
                            coiref.WriteFlag = comInfo.Flags.Contains("W");
                            coiref.UpdateFlag = comInfo.Flags.Contains("U");
                            coiref.TransmitFlag = comInfo.Flags.Contains("T");
                            _logger?.DebugFormat("Object#{0} {1}: Set Flags {2}", item.Key, comInfo.Name, comInfo.Flags);
                        }
                        else
                        {
                            _logger?.DebugFormat("Object#{0} {1}: let Flags unchanged", item.Key, comInfo.Name);
                        }


                        if (!string.IsNullOrEmpty(comInfo.FunctionText))
                        {
                            coiref.FunctionText = comInfo.FunctionText;
                            _logger?.DebugFormat("Object#{0} {1}: Set FunctionText {2}", item.Key, comInfo.Name, comInfo.FunctionText);
                        }
                        else
                        {
                            // With no supplied text, the product's default function text is
                            // restored, replacing any custom text set earlier.
                            coiref.FunctionText = coiref.ComObjectRef.FunctionText;
                            _logger?.DebugFormat("Object#{0} {1}: Set FunctionText {2} from product data", item.Key, comInfo.Name, coiref.FunctionText);
                        }
                    }
                }
            }
        }

        public IEnumerable<uint> GetActiveComObjectNumbers()
        {
            // Deferred query: the numbers are read from the device's collection when enumerated,
            // not when this is called.
            return _device.ActiveComObjectInstanceRefs.Cast<ComObjectInstanceRef>().Select(d=> d.Number);
        }

        /// <summary>
        /// Iterator method, so nothing runs until enumeration; an unknown number yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<string> GetConnectedGroupAddresses(uint number)
        {
            var comObject = _device.ActiveComObjectInstanceRefs.Cast<ComObjectInstanceRef>().FirstOrDefault(d => d.Number == number);
            if (comObject != null)
            {
                foreach (var connector in comObject.Connectors.Cast<Connector>())
                {
                    yield return connector.GroupAddress.ToString();
                }
            }
        }

        public ushort? IndividualAddress
        {
            get
            {
                return _device.IndividualAddress;
            }
        }

        public ushort? Address
        {
            get
            {
                return _device.Address;
            }
        }

        public string DisplayText
        {
            get
            {
                return _device.ToString();
            }
        }

        public string Name
        {
            get
            {
                return _device.Name;
            }
        }

        public string IndividualAddressString
        {
            get
            {
                return _device.IndividualAddressString;
            }
        }

        public string Location {
            get
            {
                // Null when the device has no building.
                return _device.Building?.Name;
            }
        }


        /// <summary>
        /// Reuses the first entry with that name, or adds one, and stores a new array produced by
        /// ToArray rather than the caller's array itself.
        /// </summary>
        public void SetBinaryData(string name, byte[] binaryDataBytes)
        {
            var theData = _device.BinaryDatas.Cast<DeviceBinaryData>().FirstOrDefault(d => d.Name == name) ?? _device.BinaryDatas.Add(name);
            if (theData !=null)
            { 
                theData.Data = binaryDataBytes.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty array rather than null when no entry has that name.
        /// </summary>
        public byte[] GetBinaryData(string name)
        {
            var theData = _device.BinaryDatas.Cast<DeviceBinaryData>().FirstOrDefault(d => d.Name == name);
            if (theData != null)
            {
                return theData.Data;
            }

            return new byte[0];
        }

        /// <summary>
        /// Maps each type id and each subtype id to the parent type's size in bits, giving the
        /// dictionary that GetParameterIdToValue takes. Add throws if an id occurs twice.
        /// </summary>
        public Dictionary<string, uint> GetDictionaryDPTypeIdToLengthInBits()
        {
            var dptNameToLengthDictionary = new Dictionary<string, uint>();
            foreach (DatapointType dpt in _device.Root.KnxMasterData.DatapointTypes)
            {
                dptNameToLengthDictionary.Add(dpt.Id, dpt.SizeInBit);

                foreach (DatapointSubtype dpst in dpt.DatapointSubtypes)
                {
                    dptNameToLengthDictionary.Add(dpst.Id, dpt.SizeInBit);
                }
            }

            return dptNameToLengthDictionary;
        }
    }
}
