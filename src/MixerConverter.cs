/*
 * Converts a block whose type is given to the constructor into a HEATER block, using two calls on
 * one converter instance. PreConvert2 runs first, on the source block. It refuses conversion when
 * HS/WS ports carry streams, when BKOP reports incomplete input, or when a stream is linked to a
 * WS port. Otherwise it copies the stream-to-port links, selected Input values (some with units)
 * and the comments into the instance's lists. PostConvert runs later, on the new block: it
 * attaches each stream to the port with the same label and writes the saved values back, skipping
 * any write that throws. The hourglass cursor shown in PreConvert2 stays up until PostConvert
 * completes or PreConvert2 exits early.
 */
using AspenTech.AspenPlus.APConvert;
using AspenTech.AspenPlus.Happ;
using AspenTech.AspenPlus.Localization;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HeatExchanger
{
    /// <summary>
    /// Converts a block into the HEATER model.
    /// </summary>
    [ComVisible(false)]
    public class MixerConverter : IAPBlockConverter2, IAPBlockConverter
    {
        #region GBLDEFS

        /// <summary>
        /// Attribute index passed to get_AttributeValue in PreConvert2 to read a value node's unit
        /// code.
        /// </summary>
        private const int HAP_UNITCOL = 3;
        /// <summary>
        /// Used in PostConvert only as an exclusive upper bound on the position in variableList.
        /// With varNames as listed, positions 6 to 11 (OPSETNAME to TRUE_COMPS) are written back
        /// even when their value is null.
        /// </summary>
        private const int HAP_COMPSTATUS = 12;
        private const int HAP_INPUT_INCOMPLETE = 64;

        // Cursor tools
        private nint gHourglassCursor;
        /// <summary>
        /// Cursor that was showing before PreConvert2 put up the hourglass. It is restored on each
        /// early return or error in PreConvert2 and at the successful end of PostConvert.
        /// </summary>
        private nint gPrevCursor;

        /// <summary>
        /// Win32 SetCursor returns the handle of the previous cursor, and that return value is how
        /// gPrevCursor is captured.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetCursor")]
        private static extern nint SetCursor(nint hCursor);

        /// <summary>
        /// With a zero instance handle, LoadCursor loads the system cursor picked by the CursorName
        /// value.
        /// </summary>
        [DllImport("user32", EntryPoint = "LoadCursor")]
        private static extern nint LoadCursor(nint hInstance, CursorName lpCursorName);

        /// <summary>
        /// Only IDC_WAIT is loaded here; the values are the Win32 system cursor identifiers.
        /// </summary>
        private enum CursorName : int
        {
            IDC_ARROW = 32512,
            IDC_WAIT = 32514,
        }

        // Data structures
        private ArrayList streamList;
        /// <summary>
        /// Holds one ConvertData per varNames entry, in the same order, including entries whose
        /// node was missing (Value left null). PostConvert's position-based null rule relies on
        /// that order.
        /// </summary>
        private ArrayList variableList;
        /// <summary>
        /// Holds one entry per varWithUnit name, in the same order, with the unit code read next to
        /// each value.
        /// </summary>
        private ArrayList varWithUnitList;
        /// <summary>
        /// Gets an entry only when the node exists and has a non-null value, so positions here need
        /// not line up with commonVarNames1.
        /// </summary>
        private ArrayList commonVarList1;
        /// <summary>
        /// Holds comment values named by their original row index as a string. Null rows are
        /// skipped, so list positions can differ from the original rows.
        /// </summary>
        private ArrayList commentList;

        /// <summary>
        /// Source model type passed to the constructor; it is upper-cased when reported through
        /// BaseSourceType.
        /// </summary>
        private string convertType;

        // struct load to connect streams between HS and model HEATER
        private class StreamConnection
        {
            public string streamName;
            /// <summary>
            /// Port value stored under the block name in the stream's own Connections folder.
            /// </summary>
            public string streamPort;

            public string blockName;
            /// <summary>
            /// Port value read from the block's Connections entry for the stream; PostConvert looks
            /// for a HEATER port with this exact label.
            /// </summary>
            public string blockPort;
        }

        // struct load to convert the block variables
        private class ConvertData
        {
            public string varName;
            public object Value;
            /// <summary>
            /// Unit code read through HAP_UNITCOL. It stays 0 where no unit was read, as for DUTY.
            /// </summary>
            public short Units;
        }

        // Input variables field
        private string[] varNames = new string[] {"SPEC_OPT","NPHASE","PHASE","BLKOPFREWAT","MAXIT","TOL","OPSETNAME","HENRY_COMPS","CHEMISTRY","FRWATEROPSET",
                                               "SOLU_WATER","TRUE_COMPS","ENERGY_BAL","RESTART","FLASH_METHOD","SIM_LEVEL","PROP_LEVEL","STREAM_LEVEL",
                                               "TERM_LEVEL","REPORT","NEWPAGE","TOTBAL","INPUT","COMPBAL","RESULTS","DESCRIPTION" };

        // Input variables with Unit Type
        private string[] varWithUnit = new string[]{ "DUTY","PRES","T_EST" };

        // Common variables
        private string[] commonVarNames1 =
            new string[]
            {
                "EO_COMPS","EO_FORM","SOLVE_OPEN","INTERACTIVE","SPARSITY","EO_LIGHT_KEY","EO-HEAVY_KEY","EO_DEP_COMPS",
                "DERIV_METHOD","SOLVE_METHOD","INIT_SCRIPT", "CHECK_FREE_W","NEG_COMP_CHK","NEG_FLOW_CHK","INLET_PHASE",
                "ALWAYS_INST","FLASH_FORM","L2_COMP_MODE","EO_L2_COMP", "VFRACX_TOL","VFRAC_TOL","FLOW_TOL", "ON_SMEO_DIFF","PRES_TOL","MIN_PRES",
                "SFRAC_TOL","EO_COMP_TOL","CHEM_METHOD", "DUTY_TOL", "AUTO_COMPS","AUTO_COMPS_T", "AUTO_PHASE", "AUTO_PHASE_T", "EO_TEMP_TOL"
            };

        // Common variables
        private string[] commonVarNames2 =
            new string[]
            {
                  "IVNAME","IVVALUE", "IVLOWER","IVUPPER","IVSTEP","BOUND_TYPE","SBWEIGHT","PHYS_QTY","UOM","IVSCALE","IVSPEC",
                  "IVENABLED","EOVAR_TYPE","THRESHOLD","RAMPED","IDESCRIPTION","SC_METHOD","USER_METHOD","SC_TYPE","LOCALSCRIPT","GLOBALSCRIPT",
                  "FVN_VARTYPE","FVN_VARIABLE","FVC_VARIABLE","FVN_SENTENCE","FVC_SENTENCE","FVN_ID1","FVC_ID1","FVN_ID2","FVC_ID2","FVN_ID3","FVN_ELEM"
            };
        // Common variables
        private string[] commonVarNames3 =  new string[]{ "SG_NAME","ENABLED","COMMENT"};

        private string[] commonVarNames4 =
            new string[]
            {
                  "PORT_ID","EO_PT_VAR","EO_PT_VALUE","EO_PT_TYPE","EO_PT_COMP","THRU","EO_PT_PHASE","EO_PT_PHYSQT",
                  "EO_PT_UOM","S_CH_NAME","VAR","SG_SPEC","HIERARCHY","SG_VALUE","SG_LOWER","SG_UPPER",
                  "SG_PHYS_QTY","SG_UOM"
            };

        /// <summary>
        /// Caption for the message boxes, read from the localized resources once per instance.
        /// </summary>
        private string title = WpfMMDialogResources.ConvertTo_Title;

        #endregion // GBLDEFS

        /// <summary>
        /// The lists start empty, and PreConvert2 clears each one before refilling it, so data from
        /// an earlier call on the same instance does not build up.
        /// </summary>
        public MixerConverter(string type)
        {
            convertType = type;
            streamList = new ArrayList();
            variableList = new ArrayList();
            varWithUnitList = new ArrayList();
            commonVarList1 = new ArrayList();
            commentList = new ArrayList();
        }

        #region IAPBlock Members

        public string BaseDestinationType
        {
            get { return "HEATER"; }
        }

        public string BaseSourceType
        {
            get { return convertType.ToUpper(); }
        }

        public string Description
        {
            get
            {
                // Joins localized fragments around the upper-cased source type and "HEATER"; for
                // type "mixer" the sentence names MIXER as the source.
                return WpfMMDialogResources.ConvertTo_This + " " + this.BaseSourceType + " " + WpfMMDialogResources.ConvertTo_ConverTo + " " + this.BaseDestinationType + " " + WpfMMDialogResources.ConvertTo_Model;
            }
        }

        public string DestLibraryFile
        {
            get { return ""; }
        }

        public string DestLibraryModelType
        {
            get { return ""; }
        }

        public string DestLibraryName
        {
            get { return ""; }
        }

        public string DisplayName
        {
            get { return ""; }
        }


        #endregion

        #region IAPBlockConverter Members

        /// <summary>
        /// Does nothing; PreConvert2 does all the checking and capturing.
        /// </summary>
        public void PreConvert(IHNode pNode)
        {
        }

        /// <summary>
        /// Returns 0 when the block may be converted and its data has been captured, and 1 after a
        /// message when conversion is refused. Unexpected errors are shown and rethrown.
        /// </summary>
        public int PreConvert2(IHNode pNode)
        {
            IHNode nodeBKOP = null;

            // Load hourglass cursor
            gHourglassCursor = LoadCursor(IntPtr.Zero, CursorName.IDC_WAIT);
            // The previous cursor is kept so PostConvert can restore it. The early returns below
            // restore it themselves.
            gPrevCursor = SetCursor(gHourglassCursor); // Display hourglass cursor

            if (pNode == null)
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Node,title);
                SetCursor(gPrevCursor);
                return 1;
            }

            // Not allow convert if streams of ports are not empty
            IHNode hsNodeIn = pNode.FindNode(@"Ports/HS(IN)");
            IHNode hsNodeOut = pNode.FindNode(@"Ports/HS(OUT)");
            IHNode wsNodeIn = pNode.FindNode(@"Ports/WS(IN)");
            IHNode wsNodeOut = pNode.FindNode(@"Ports/WS(OUT)");

            // A port node that exists and has any element stops conversion; a port node that is
            // absent counts as empty.
            if ((hsNodeIn != null && hsNodeIn.Elements.Count > 0) || (hsNodeOut != null && hsNodeOut.Elements.Count > 0) || (wsNodeIn != null && wsNodeIn.Elements.Count > 0) || (wsNodeOut != null && wsNodeOut.Elements.Count > 0))
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Mixer_Stream, this.title, MessageBoxButtons.OK);
                SetCursor(gPrevCursor);
                return 1;
            }

            // Not allow convert if input data not completed (missing some required features)
            nodeBKOP = pNode.FindNode(@"CC Nodes/BKOP");

            // The BKOP value is read as a boolean, and false means the input is incomplete. If the
            // node is absent, conversion goes on.
            if (nodeBKOP != null && !Convert.ToBoolean(nodeBKOP.get_Value()))
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Input_Incomplete, title);
                SetCursor(gPrevCursor);
                return 1;
            }

            // read the HS connections
            try
            {
                // Read the HS model connections:stream-port
                IHNode connectNode = pNode.FindNode("Connections");
                IHNodeCol connectNodeCol = connectNode.Elements;

                if (connectNodeCol != null)
                {
                    // The block node's own value, read with Type.Missing as the index, is used as
                    // the block name in the stream path below.
                    string blockName = pNode[Type.Missing];
                    streamList.Clear();

                    for (int i = 0; i < connectNodeCol.Count; i++)
                    {
                        // Each label in the block's Connections folder is taken as a stream name.
                        string streamName = connectNodeCol.get_Label(0, i);
                        // The path climbs two levels from the block node to the Streams folder and
                        // then to the stream's Connections entry for this block. If that entry is
                        // absent, the stream is not recorded.
                        IHNode streamConnection = pNode.FindNode(@"../../Streams/" + streamName + @"/Connections/" + blockName);

                        if (streamConnection != null)
                        {
                            StreamConnection aStrConnect = new StreamConnection();
                            IHNode node = connectNode.FindNode(streamName);

                            // no work stream allowed
                            try
                            {
                                // A block port value containing "WS" marks a work stream and stops
                                // conversion. A COMException while reading it only skips this
                                // check for that stream.
                                if (node.get_Value().ToString().Contains("WS"))
                                {
                                    MessageBox.Show(WpfMMDialogResources.ConvertTo_WorkStream, title);
                                    SetCursor(gPrevCursor);
                                    return 1;
                                }
                            }
                            catch (COMException)
                            {
                            }

                            aStrConnect.streamName = streamName;
                            aStrConnect.blockName = blockName;
                            aStrConnect.streamPort = streamConnection.get_Value().ToString();
                            aStrConnect.blockPort = node.get_Value().ToString();

                            streamList.Add(aStrConnect);
                        }
                    }
                }

                // read the HEATER Input data
                variableList.Clear();
                // Input format variables
                for (int i = 0; i < varNames.Count(); i++)
                {
                    ConvertData aVar = new ConvertData();
                    aVar.varName = varNames[i];

                    // SPEC_OPT is never read from the source; it is set to "PD" for the HEATER.
                    if (i == 0)
                        aVar.Value = "PD";
                    else
                    {
                        string pStr = @"Input/" + varNames[i];
                        IHNode node = pNode.FindNode(pStr);

                        // When the node is missing, an entry with a null Value is still added,
                        // keeping list positions equal to varNames positions.
                        if (node != null)
                            aVar.Value = node.get_Value();
                    }
                    variableList.Add(aVar);
                }

                varWithUnitList.Clear();
                // Input format variables with Units
                for (int i = 0; i < varWithUnit.Count(); i++)
                {
                    ConvertData aVar = new ConvertData();
                    aVar.varName = varWithUnit[i];

                    // DUTY is not read from the source: it is set to 0.0 and its Units stay 0.
                    if (i == 0)
                        aVar.Value = 0.0;
                    else
                    {
                        string pStr = @"Input/" + varWithUnit[i];
                        IHNode node = pNode.FindNode(pStr);

                        if (node != null)
                        {
                            aVar.Value = node.get_Value();
                            aVar.Units = Convert.ToInt16(node.get_AttributeValue(HAP_UNITCOL));
                        }
                    }
                    varWithUnitList.Add(aVar);
                }

                commonVarList1.Clear();
                // Common format variables
                for (int i = 0; i < commonVarNames1.Count(); i++)
                {
                    ConvertData aVar = new ConvertData();
                    aVar.varName = commonVarNames1[i];

                    string pStr = @"Input/" + commonVarNames1[i];
                    IHNode node = pNode.FindNode(pStr);

                    // The value is read twice, once for the null check and once for the copy;
                    // entries with null values are dropped.
                    if (node != null && (node.get_Value() != null))
                    {
                        aVar.Value = node.get_Value();
                        commonVarList1.Add(aVar);
                    }
                }

                commentList.Clear();
                // Comments format variables
                IHNode commentsNode = pNode.FindNode(@"Comments");
                IHNodeCol commentCol = commentsNode.Elements;

                if ((commentCol != null) && (commentCol.Count > 0))
                {
                    for (int i = 0; i < commentCol.Count; i++)
                    {
                        ConvertData aVar = new ConvertData();
                        // The row index becomes the name, though PostConvert places comments by
                        // list position instead.
                        aVar.varName = i.ToString();
                        IHNode vNode = commentsNode.Elements[i];

                        if ((vNode != null) && (vNode.get_Value() != null))
                        {
                            aVar.Value = vNode.get_Value();
                            commentList.Add(aVar);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot convert to Heater");
                SetCursor(gPrevCursor);
                // Rethrows a new Exception that carries only the original message, not its type or
                // stack trace.
                throw new Exception(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Must run after PreConvert2 on the same instance, because it reads only the lists
        /// captured there; pNode is the new HEATER block.
        /// </summary>
        public void PostConvert(IHNode pNode)
        {
            // Connect stream info to HEATER ports
            IHNode portNode = pNode.FindNode("Ports");
            IHNodeCol portCol = portNode.Elements;

            try
            {
                if (portCol != null)
                {
                    for (int i = 0; i < streamList.Count; i++)
                    {
                        StreamConnection aStrConnect = streamList[i] as StreamConnection;

                        for (int j = 0; j < portCol.Count; j++)
                        {
                            string pName = portCol.get_Label(0, j); // port label

                            // A port matches when CompareTo returns 0. The stream is added to the
                            // first matching port and the search stops, so it is linked at most
                            // once.
                            if (pName.CompareTo(aStrConnect.blockPort) == 0)
                            {
                                string stName = aStrConnect.streamName;

                                IHNodeCol aPort = portNode.FindNode(pName).Elements;

                                // A matching port without an element collection leaves that stream
                                // unattached.
                                if (aPort == null)
                                    break;

                                aPort.Add(stName);
                                break;
                            }
                        }
                    }
                }

                // Copy input variables to the block Input folder
                IHNode sNode = null;
                int cnt = variableList.Count;

                for (int i = 0; i < cnt; i++)
                {
                    ConvertData aVar = variableList[i] as ConvertData;

                    sNode = pNode.FindNode("Input/" + aVar.varName);

                    try
                    {
                        // Each write has its own empty catch, so a value the new block rejects is
                        // skipped and the loop goes on.
                        if (sNode != null && (aVar.Value != null))
                            sNode.set_Value(Type.Missing, aVar.Value);
                        else
                        {
                            // Null values are written only for positions 6 to 11; other null
                            // entries leave the new block's value untouched.
                            if ((sNode != null) && (aVar.Value == null) && (i > 5) && (i < HAP_COMPSTATUS))
                                sNode.set_Value(Type.Missing, aVar.Value);
                        }
                    }
                    catch { }
                }

                // Copy input variables with Unit to the block Input folder
                cnt = varWithUnitList.Count;

                for (int i = 0; i < cnt; i++)
                {
                    ConvertData aVar = varWithUnitList[i] as ConvertData;

                    sNode = pNode.FindNode("Input/" + aVar.varName);

                    try
                    {
                        if (sNode != null && (aVar.Value != null))
                            sNode.SetValueAndUnit(aVar.Value,aVar.Units);
                    }
                    catch { }
                }

                // Copy common variables to the block Input folder
                cnt = commonVarList1.Count;

                for (int i = 0; i < cnt; i++)
                {
                    ConvertData aVar = commonVarList1[i] as ConvertData;

                    sNode = pNode.FindNode("Input/" + aVar.varName);

                    try
                    {
                        // Only entries captured with non-null values reach this loop, so the null
                        // check here guards only against a missing node.
                        if (sNode != null && (aVar.Value != null))
                            sNode.set_Value(Type.Missing, aVar.Value);
                    }
                    catch { }
                }

                // Copy comments to the comment Input folder
                cnt = commentList.Count;

                for (int i = 0; i < cnt; i++)
                {
                    ConvertData aVar = commentList[i] as ConvertData;

                    // The Comments folder is looked up again for each comment.
                    sNode = pNode.FindNode("Comments");

                    try
                    {
                        if (sNode != null && (aVar.Value != null))
                        {
                            // Inserts a row at position i and then fills it, so comments go in
                            // list order. For example, if source rows 0 and 2 had values and row 1
                            // was null, they land in rows 0 and 1.
                            sNode.Elements.InsertRow(0, i);
                            sNode.Elements[i].set_Value(Type.Missing, aVar.Value);
                        }
                    }
                    catch { }
                }
                // The cursor is restored only here, after every copy loop has run.
                SetCursor(gPrevCursor); // Return to normal cursor just before quit
            }
            catch (Exception ex)
            {
                // A failure outside the per-value catches, such as a missing Ports folder, is
                // shown here and rethrown with only its message.
                MessageBox.Show(WpfMMDialogResources.ConvertTo_CannotBeConverted, title);
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
