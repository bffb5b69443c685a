using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using GEOToolkitForArcGIS;

namespace GpToolRunner
{
    /// <summary>
    /// Does the host's part of starting the toolbox's tools: lists them, lists a tool's parameters,
    /// or sets, validates and executes a tool with values given as text.
    /// </summary>
    public static class ToolRunner
    {
        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        /// <summary>
        /// beforeExecute, when given, sees the validated parameters before Execute, as a user working in the map
        /// would (selecting features of an input layer, say).
        /// </summary>
        public static int Run(string[] args, TextWriter output, Action<IArray> beforeExecute = null)
        {
            IGPFunctionFactory factory = GlobalTools.GetGpFactory;
            if (args.Length == 0)
            {
                IEnumGPName names = factory.GetFunctionNames();
                names.Reset();
                for (IGPName name = names.Next(); name != null; name = names.Next())
                    output.WriteLine("{0}\t{1}", name.Name, name.DisplayName);
                return 0;
            }

            IGPFunction function = factory.GetFunction(args[0]);
            if (function == null || function.Name != args[0])
            {
                output.WriteLine("Unknown tool: " + args[0]);
                return 1;
            }
            IArray parameters = function.ParameterInfo;
            if (args.Length == 1)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    var parameter = (IGPParameter)parameters.get_Element(i);
                    output.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", parameter.Name, parameter.DisplayName,
                        parameter.Direction == esriGPParameterDirection.esriGPParameterDirectionInput ? "input" : "output",
                        parameter.ParameterType.ToString().Replace("esriGPParameterType", "").ToLowerInvariant(),
                        parameter.DataType.Name);
                }
                return 0;
            }

            for (int i = 1; i < args.Length && i <= parameters.Count; i++)
            {
                if (args[i] == "#") continue;
                var parameter = (IGPParameterEdit3)parameters.get_Element(i - 1);
                try
                {
                    parameter.Value = ((IGPParameter)parameter).DataType.CreateValue(args[i]);
                }
                catch (ArgumentException ex)
                {
                    output.WriteLine("ERROR: {0}: {1}", ((IGPParameter)parameter).Name, ex.Message);
                    return 1;
                }
                parameter.Altered = true;
            }

            IGPEnvironmentManager envMgr = new GPEnvironmentManagerClass();
            IGPMessages validation;
            try
            {
                validation = function.Validate(parameters, true, envMgr);
            }
            catch (Exception ex)
            {
                // Like a host: what a tool throws is shown as an error and ends the run.
                output.WriteLine("ERROR: " + ex.Message);
                return 1;
            }
            bool failed = false;
            for (int i = 0; i < parameters.Count; i++)
            {
                var parameter = (IGPParameter)parameters.get_Element(i);
                IGPValue value = parameter.Value;
                output.WriteLine("{0} = {1}", parameter.Name, value == null ? "" : value.GetAsText());
                if (i < validation.Messages.Count)
                {
                    var message = (IGPMessage)validation.Messages.get_Element(i);
                    failed |= Print(output, message);
                }
            }
            if (failed) return 1;

            beforeExecute?.Invoke(parameters);
            IGPMessages messages = new GPMessagesClass();
            try
            {
                function.Execute(parameters, new TrackCancelClass(), envMgr, messages);
            }
            catch (Exception ex)
            {
                // What the tool throws follows the messages it added, as an error.
                messages.AddError(0, ex.Message);
            }
            for (int i = 0; i < messages.Messages.Count; i++)
                failed |= Print(output, (IGPMessage)messages.Messages.get_Element(i));
            return failed ? 1 : 0;
        }

        /// <summary>
        /// Prints a message with its severity; returns true for an error.
        /// </summary>
        private static bool Print(TextWriter output, IGPMessage message)
        {
            if (string.IsNullOrEmpty(message.Description)) return message.Type == esriGPMessageType.esriGPMessageTypeError;
            string severity = message.Type.ToString().Replace("esriGPMessageType", "").ToUpperInvariant();
            output.WriteLine("{0}: {1}", severity, message.Description);
            return message.Type == esriGPMessageType.esriGPMessageTypeError;
        }
    }
}
