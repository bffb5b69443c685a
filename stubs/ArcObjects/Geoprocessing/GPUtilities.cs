// A stand-in for ArcObjects, not the real library: GPUtilities (unpacking and decoding values, internal validation).
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPUtilities
    {
        /// <summary>The value of a parameter (or the value itself); null for null.</summary>
        IGPValue UnpackGPValue(object paramOrValue);
        /// <summary>The feature class a value names and the layer's query filter; nulls when there is none.</summary>
        void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter);
        /// <summary>The feature layer of a value: the same FeatureLayerClass each time for one value (so its selection stays).</summary>
        ILayer DecodeLayer(IGPValue value);
        /// <summary>The table (or feature class as a table) a value names and the view's query filter; nulls when there is none.</summary>
        void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter);
    }

    /// <summary>
    /// Decodes values whose text is a catalog path (data/sample.gdb/parcels, relative to the current directory
    /// or absolute) through the geodatabase file store, and does the host's internal validation.
    /// </summary>
    public class GPUtilities : IGPUtilities
    {
        public IGPValue UnpackGPValue(object paramOrValue)
        {
            if (paramOrValue == null) return null;
            IGPParameter parameter = paramOrValue as IGPParameter;
            if (parameter != null) return parameter.Value;
            IGPValue value = paramOrValue as IGPValue;
            if (value != null) return value;
            throw new ArgumentException("Not a geoprocessing parameter or value: " + paramOrValue.GetType().Name);
        }

        public void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            featureClass = null;
            queryFilter = null;
            IFeatureLayer layer = DecodeLayer(value) as IFeatureLayer;
            if (layer == null) return;
            featureClass = layer.FeatureClass;
            queryFilter = new QueryFilterClass();
            IFeatureLayerDefinition definition = layer as IFeatureLayerDefinition;
            queryFilter.WhereClause = definition != null ? definition.DefinitionExpression : string.Empty;
        }

        public ILayer DecodeLayer(IGPValue value)
        {
            GPCatalogPathValue pathValue = value as GPCatalogPathValue;
            if (pathValue != null && pathValue.DecodedLayer != null) return (ILayer)pathValue.DecodedLayer;
            IFeatureClass fc = OpenDataset(value) as IFeatureClass;
            if (fc == null) return null;
            FeatureLayerClass layer = new FeatureLayerClass();
            layer.FeatureClass = fc;
            layer.Name = NameOf(value, (IDataset)fc);
            if (pathValue != null) pathValue.DecodedLayer = layer;
            return layer;
        }

        public void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter)
        {
            table = OpenDataset(value) as ITable;
            // the definition query of the table view (or layer) already decoded from this value
            GPCatalogPathValue pathValue = value as GPCatalogPathValue;
            object view = pathValue == null ? null : pathValue.DecodedTable ?? pathValue.DecodedLayer;
            string definition = view is ITableDefinition ? ((ITableDefinition)view).DefinitionExpression
                : view is IFeatureLayerDefinition ? ((IFeatureLayerDefinition)view).DefinitionExpression : string.Empty;
            queryFilter = table == null ? null : new QueryFilterClass { WhereClause = definition };
        }

        /// <summary>The standalone table of a value: the same StandaloneTableClass each time for one value.</summary>
        public IStandaloneTable DecodeStandaloneTable(IGPValue value)
        {
            GPCatalogPathValue pathValue = value as GPCatalogPathValue;
            if (pathValue != null && pathValue.DecodedTable != null) return (IStandaloneTable)pathValue.DecodedTable;
            ITable table = OpenDataset(value) as ITable;
            if (table == null) return null;
            StandaloneTableClass standalone = new StandaloneTableClass();
            standalone.Table = table;
            standalone.Name = NameOf(value, table as IDataset);
            if (pathValue != null) pathValue.DecodedTable = standalone;
            return standalone;
        }

        public IFeatureClass OpenFeatureClassFromString(string catalogPath)
        {
            return FileStore.OpenDataset(FullPath(catalogPath)) as IFeatureClass;
        }

        /// <summary>Stand-in internals: the dataset a value's text names, or null.</summary>
        internal static IDataset OpenDataset(IGPValue value)
        {
            if (value == null || value.IsEmpty()) return null;
            return FileStore.OpenDataset(FullPath(value.GetAsText()));
        }

        private static string FullPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            try { return Path.GetFullPath(path.Trim()); }
            catch (Exception) { return path; }
        }

        private static string NameOf(IGPValue value, IDataset dataset)
        {
            if (dataset != null && !string.IsNullOrEmpty(dataset.Name)) return dataset.Name;
            return Path.GetFileName(value.GetAsText().TrimEnd('/', '\\'));
        }

        // -----------------------------------------------------------------------------------------
        // internal validation

        /// <summary>
        /// What the host checks before a tool's UpdateMessages, giving one message per parameter (in order):
        /// a required input (or required, non-derived output) that is enabled but has no value is an error
        /// (000735); an input layer, table or field that does not exist is an error (000732, 000728). A derived
        /// output that depends on an input takes over that input's value. Parameters without a problem get an
        /// empty message.
        /// </summary>
        public IGPMessages InternalValidate(IArray paramInfo, IArray paramValues, bool updateValues, bool checkInputs, IGPEnvironmentManager envMgr)
        {
            GPMessagesClass messages = new GPMessagesClass();
            IArray values = paramValues ?? paramInfo;
            if (values == null) return messages;

            for (int i = 0; i < values.Count; i++)
            {
                IGPParameter parameter = values.get_Element(i) as IGPParameter;
                IGPParameter definition = paramInfo != null && i < paramInfo.Count ? paramInfo.get_Element(i) as IGPParameter : null;
                IGPMessage message = null;
                if (parameter == null)
                {
                    messages.Add(new GPMessage());
                    continue;
                }
                try
                {
                    message = ValidateOne(parameter, definition ?? parameter, values);
                }
                catch (Exception e)
                {
                    message = GPText.Error(string.Format("ERROR 000582: Error occurred during validation of {0}: {1}", parameter.DisplayName, e.Message));
                }
                messages.Add(message ?? new GPMessage());
                IGPParameterEdit3 edit = parameter as IGPParameterEdit3;
                if (edit != null) edit.HasBeenValidated = true;
            }
            return messages;
        }

        private static IGPMessage ValidateOne(IGPParameter parameter, IGPParameter definition, IArray values)
        {
            IGPValue value = parameter.Value;
            esriGPParameterType type = definition.ParameterType;
            if (type == esriGPParameterType.esriGPParameterTypeDerived)
            {
                TakeOverDependency(parameter, values);
            }
            else if ((value == null || value.IsEmpty()) && type == esriGPParameterType.esriGPParameterTypeRequired && parameter.Enabled)
            {
                return GPText.Error(string.Format("ERROR 000735: {0}: Value is required", parameter.DisplayName));
            }
            else if (value != null && parameter.Enabled && parameter.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
            {
                return CheckExists(parameter, value, values);
            }
            return null;
        }

        /// <summary>
        /// An input layer or table (alone or in a multivalue) must open as a dataset of its kind (000732); a field must
        /// be in the dataset of the parameter it depends on (000728). Empty values are not checked.
        /// </summary>
        private static IGPMessage CheckExists(IGPParameter parameter, IGPValue value, IArray values)
        {
            IGPMultiValue multi = value as IGPMultiValue;
            for (int m = 0; m < (multi == null ? 1 : multi.Count); m++)
            {
                IGPValue member = multi == null ? value : multi.get_Value(m);
                if (member == null || member.IsEmpty()) continue;
                if (member is GPFeatureLayer || member is GPTableView)
                {
                    IDataset dataset = OpenDataset(member);
                    if (member is GPFeatureLayer ? !(dataset is IFeatureClass) : !(dataset is ITable))
                        return GPText.Error(string.Format("ERROR 000732: {0}: Dataset {1} does not exist or is not supported", parameter.DisplayName, member.GetAsText()));
                }
                else if (member is IField)
                {
                    IGPParameter dependency = FirstDependency(parameter, values);
                    IClass table = dependency == null ? null : OpenDataset(dependency.Value) as IClass;
                    if (table != null && table.FindField(member.GetAsText()) < 0)
                        return GPText.Error(string.Format("ERROR 000728: Field {0} does not exist within table", member.GetAsText()));
                }
            }
            return null;
        }

        private static IGPParameter FindParameter(IArray values, string name)
        {
            for (int i = 0; i < values.Count; i++)
            {
                IGPParameter p = values.get_Element(i) as IGPParameter;
                if (p != null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p;
            }
            return null;
        }

        private static IGPParameter FirstDependency(IGPParameter parameter, IArray values)
        {
            IArray dependencies = parameter.Dependencies;
            for (int d = 0; dependencies != null && d < dependencies.Count; d++)
            {
                IGPParameter p = FindParameter(values, dependencies.get_Element(d) as string);
                if (p != null) return p;
            }
            return null;
        }

        /// <summary>A derived output shows the value of the input it depends on.</summary>
        private static void TakeOverDependency(IGPParameter parameter, IArray values)
        {
            IGPParameterEdit3 edit = parameter as IGPParameterEdit3;
            IGPParameter dependency = FirstDependency(parameter, values);
            if (edit == null || dependency == null || dependency.Value == null || dependency.Value.IsEmpty()) return;
            string text = dependency.Value.GetAsText();
            IGPDataType type = parameter.DataType ?? dependency.Value.DataType;
            try
            {
                edit.Value = type.CreateValue(text);
            }
            catch (ArgumentException)
            {
                edit.Value = dependency.Value;
            }
        }
    }

    public class GPUtilitiesClass : GPUtilities { }
}
