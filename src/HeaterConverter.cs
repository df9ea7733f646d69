using AspenTech.AspenPlus.APConvert;
using AspenTech.AspenPlus.Happ;
using AspenTech.AspenPlus.Localization;
using AspenTech.AspenPlus.UnmanagedWrapper;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HeatExchanger
{
    /// <summary>
    /// Heater Converter class, this class is used to convert Aspen Heater into HeatX
    /// </summary>
    [ComVisible(false)]
    public class HeaterConverter : IAPBlockConverter2
    {
        /// <summary>
        /// Attribute index of the unit column.
        /// </summary>
        private const int HAP_UNITCOL = 3;

        /// <summary>
        /// Attribute index of the unit row.
        /// </summary>
        private const int HAP_UNITROW = 2;

        /// <summary>
        /// To identify which side is the hot side
        /// </summary>
        private string side;

        /// <summary>
        /// To identify whether the block is pressure flash
        /// </summary>
        private bool pspec;

        /// <summary>
        /// Sets the mouse cursor to an hourglass.
        /// </summary>
        private IntPtr gHourglassCursor;

        /// <summary>
        /// Saves off the previous cursor when we set our hourglass.
        /// </summary>
        private IntPtr gPrevCursor;

        /// <summary>
        /// The stream connection list
        /// </summary>
        private ArrayList streamList;

        /// <summary>
        /// The main variable list of converter
        /// </summary>
        private ArrayList variableList;

        /// <summary>
        /// The variable arraylist that has unit set
        /// </summary>
        private ArrayList varWithUnitList;

        /// <summary>
        /// The common variables arraylist1
        /// </summary>
        private ArrayList commonVarList1;

        /// <summary>
        /// The comments arraylist
        /// </summary>
        private ArrayList commentList;

        /// <summary>
        /// Converter block type
        /// </summary>
        private string convertType;

        /// <summary>
        /// Class StreamConnection
        /// </summary>
        private class StreamConnection
        {
            /// <summary>
            /// The stream name
            /// </summary>
            public string streamName;
            /// <summary>
            /// The stream port
            /// </summary>
            public string streamPort;

            /// <summary>
            /// The block name
            /// </summary>
            public string blockName;
            /// <summary>
            /// The block port
            /// </summary>
            public string blockPort;
        }

        /// <summary>
        /// Class ConvertData
        /// </summary>
        private class ConvertData
        {
            /// <summary>
            /// The variable name
            /// </summary>
            public string varName;
            /// <summary>
            /// The value
            /// </summary>
            public object Value;
            /// <summary>
            /// The units
            /// </summary>
            public short Units;
        }

        /// <summary>
        /// Class CursorName
        /// </summary>
        private enum CursorName : int
        {
            /// <summary>
            /// The IDC arrow
            /// </summary>
            IDC_ARROW = 32512,
            /// <summary>
            /// The IDC wait
            /// </summary>
            IDC_WAIT = 32514
        }

        /// <summary>
        /// Sets the mouse cursor.
        /// </summary>
        /// <param name="hCursor">The cursor handle.</param>
        [DllImport("user32", EntryPoint = "SetCursor")]
        private static extern IntPtr SetCursor(IntPtr hCursor);

        // Function imported from Win32.
        /// <summary>
        /// Loads a system cursor.
        /// </summary>
        /// <param name="hInstance">The module instance.</param>
        /// <param name="lpCursorName">The cursor name.</param>
        [DllImport("user32", EntryPoint = "LoadCursor")]
        private static extern IntPtr LoadCursor(IntPtr hInstance, CursorName lpCursorName);

        /// <summary>
        /// Heater variable names
        /// </summary>
        private string[] varNames = { "ENERGY_BAL", "RESTART", "FLASH_METHOD", "SIM_LEVEL", "PROP_LEVEL", "STREAM_LEVEL", "TERM_LEVEL", "REPORT", "NEWPAGE", "TOTBAL", "INPUT", "COMPBAL", "RESULTS", "DESCRIPTION" };
        /// <summary>
        /// Heater var name 
        /// </summary>
        private string[] heaterVarNames = { "NPHASE", "PHASE", "BLKOPFREWAT", "MAXIT", "TOL", "OPSETNAME", "HENRY_COMPS", "CHEMISTRY", "FRWATEROPSET", "SOLU_WATER", "TRUE_COMPS", "UTILITY_ID" };
        /// <summary>
        /// Heatx hot variable name
        /// </summary>
        private string[] heatxVarNamesHot = { "1NPHASE", "1PHASE", "1FREEWAT", "1FMAXIT", "1FTOL", "HOPSET", "HHENRY_COMPS", "HCHEMISTRY", "HFREE_WATER", "HSOLU_WATER", "HTRUE_COMPS", "COLD_UTIL" };
        /// <summary>
        /// Heatx cold variable name
        /// </summary>
        private string[] heatxVarNamesCold = { "2NPHASE", "2PHASE", "2FREEWAT", "2FMAXIT", "2FTOL", "COPSET", "CHENRY_COMPS", "CCHEMISTRY", "CFREE_WATER", "CSOLU_WATER", "CTRUE_COMPS", "HOT_UTIL" };
        /// <summary>
        /// Heater variable list that has units
        /// </summary>
        private string[] heaterVarWithUnit = { "TEMP", "DUTY", "DELT", "DEGSUB", "DEGSUP", "VFRAC" };
        /// <summary>
        /// Common variable names1
        /// </summary>
        private string[] commonVarNames1 = { "EO_COMPS", "EO_FORM", "SOLVE_OPEN", "INTERACTIVE", "SPARSITY", "EO_LIGHT_KEY", "EO-HEAVY_KEY", "EO_DEP_COMPS", "DERIV_METHOD", "SOLVE_METHOD", "INIT_SCRIPT", "CHECK_FREE_W", "NEG_COMP_CHK", "NEG_FLOW_CHK", "INLET_PHASE", "ALWAYS_INST", "FLASH_FORM", "L2_COMP_MODE", "EO_L2_COMP", "VFRACX_TOL", "VFRAC_TOL", "FLOW_TOL", "ON_SMEO_DIFF", "PRES_TOL", "MIN_PRES", "SFRAC_TOL", "EO_COMP_TOL", "CHEM_METHOD", "DUTY_TOL", "AUTO_COMPS", "AUTO_COMPS_T", "AUTO_PHASE", "AUTO_PHASE_T", "EO_TEMP_TOL" };
        /// <summary>
        /// Common variable names2
        /// </summary>
        private string[] commonVarNames2 = { "IVNAME", "IVVALUE", "IVLOWER", "IVUPPER", "IVSTEP", "BOUND_TYPE", "SBWEIGHT", "PHYS_QTY", "UOM", "IVSCALE", "IVSPEC", "IVENABLED", "EOVAR_TYPE", "THRESHOLD", "RAMPED", "IDESCRIPTION", "SC_METHOD", "USER_METHOD", "SC_TYPE", "LOCALSCRIPT", "GLOBALSCRIPT", "FVN_VARTYPE", "FVN_VARIABLE", "FVC_VARIABLE", "FVN_SENTENCE", "FVC_SENTENCE", "FVN_ID1", "FVC_ID1", "FVN_ID2", "FVC_ID2", "FVN_ID3", "FVN_ELEM" };
        /// <summary>
        /// Common variable names3
        /// </summary>
        private string[] commonVarNames3 = { "SG_NAME", "ENABLED", "COMMENT" };
        /// <summary>
        /// Common variable names4
        /// </summary>
        private string[] commonVarNames4 = { "PORT_ID", "EO_PT_VAR", "EO_PT_VALUE", "EO_PT_TYPE", "EO_PT_COMP", "THRU", "EO_PT_PHASE", "EO_PT_PHYSQT", "EO_PT_UOM", "S_CH_NAME", "VAR", "SG_SPEC", "HIERARCHY", "SG_VALUE", "SG_LOWER", "SG_UPPER", "SG_PHYS_QTY", "SG_UOM" };

        /// <summary>
        /// Title string for Heat Exchanger converter dialog 
        /// </summary>
        private string title = WpfMMDialogResources.ConvertTo_Title;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaterConverter"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public HeaterConverter(string type)
        {
            // The lists are filled in PreConvert2 and read back in PostConvert, so the same
            // instance has to be used for both calls on one block.
            this.convertType = type;
            this.streamList = new ArrayList();
            this.variableList = new ArrayList();
            this.varWithUnitList = new ArrayList();
            this.commonVarList1 = new ArrayList();
            this.commentList = new ArrayList();
        }

        /// <summary>
        /// Gets the base HEATX.
        /// </summary>
        /// <value>
        /// The base destination type.
        /// </value>
        public string BaseDestinationType
        {
            // Every converted block becomes a HEATX, whatever the source type.
            get { return "HEATX"; }
        }

        /// <summary>
        /// Gets the base type.
        /// </summary>
        /// <value>
        /// The type of the base source.
        /// </value>
        public string BaseSourceType
        {
            // The type passed to the constructor is upper-cased so it matches the block type
            // names.
            get { return this.convertType.ToUpper(); }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get { return WpfMMDialogResources.ConvertTo_This + " " + this.BaseSourceType + " " + WpfMMDialogResources.ConvertTo_ConverTo + " " + this.BaseDestinationType + " " + WpfMMDialogResources.ConvertTo_Model; }
        }

        /// <summary>
        /// No library file support
        /// </summary>
        /// <value>
        /// The destination library file.
        /// </value>
        public string DestLibraryFile
        {
            get { return ""; }
        }

        /// <summary>
        /// No library file support
        /// </summary>
        /// <value>
        /// The type of the destination library model.
        /// </value>
        public string DestLibraryModelType
        {
            get { return ""; }
        }

        /// <summary>
        /// No library file support
        /// </summary>
        /// <value>
        /// Destination library name.
        /// </value>
        public string DestLibraryName
        {
            get { return ""; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get { return "Aspen Heatx"; }
        }

        /// <summary>
        /// All extra functionality besides Convert to should be checked.  A default of true is used
        /// so that all existing Converters that call this method before performing the
        /// Convert To process do not need to be updated.
        /// </summary>
        /// <param name="pNode">The p node.</param>
        public void PreConvert(IHNode pNode)
        {
            // No implementation - PreConvert2 is used
        }

        /// <summary>
        /// All extra functionality besides Convert to should be checked.  A default of true is used
        /// so that all existing Converters that call this method before performing the
        /// Convert To process do not need to be updated.
        /// </summary>
        /// <param name="pNode">The p node.</param>
        /// <returns>
        /// 0 Yes, Converter proceeds with converting
        /// === 1 (It can be any no zero value)
        /// No, Converter is cancelled(This is user choice) 
        /// </returns>
        public int PreConvert2(IHNode pNode)
        {
            // The hourglass stays on through PreConvert2 and is restored at the end of
            // PostConvert, or by each early return.
            this.gHourglassCursor = LoadCursor(IntPtr.Zero, CursorName.IDC_WAIT);
            this.gPrevCursor = SetCursor(this.gHourglassCursor);
            if (pNode == null)
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Node, title);
                SetCursor(this.gPrevCursor);
                return 1;
            }

            // HOT is the default side. It is overwritten only when the calculated duty is zero or
            // positive.
            this.side = "HOT";
            // The calculated duty decides which side the heater stream goes to
            IHNode outputQCALC = pNode.FindNode("Output/QCALC");
            // Without a calculated duty there is no way to pick a side, so the block has to have
            // been run before it can be converted.
            if (outputQCALC != null && outputQCALC.Value != null)
            {
                // A zero or positive duty means the heater adds heat, so its stream becomes the
                // cold side of the exchanger. A negative duty leaves it on the hot side.
                if (Convert.ToDouble(outputQCALC.Value) >= 0)
                {
                    this.side = "COLD";
                }
            }
            else
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Heat_Duty, this.title);
                SetCursor(this.gPrevCursor);
                return 1;
            }

            // A block that uses a utility can only be converted if the utility
            // is flash based and works on the other side
            IHNode uid = pNode.FindNode("Input/UTILITY_ID");
            if (uid != null && uid.Value != null)
            {
                string utility = Convert.ToString(uid.Value);
                IHNode parentNode = pNode.FindNode("../..");
                IHNode utilitiesNode = null;
                // Walks up the tree until a node with a Utilities child is found. If none is ever
                // found, FindNode returns null and this loop throws.
                while ((utilitiesNode = parentNode.FindNode("Utilities")) == null)
                {
                    parentNode = parentNode.FindNode("../../..");
                }

                IHNode flashNode = utilitiesNode.FindNode(utility + "/Input/CALOPT");
                if (flashNode != null && flashNode.Value != null)
                {
                    // Only flash-based utilities can stand in for the other side of the exchanger.
                    if (Convert.ToString(flashNode.Value) != "FLASH")
                    {
                        MessageBox.Show(WpfMMDialogResources.ConvertTo_wrongUtility, this.title, MessageBoxButtons.OK);
                        SetCursor(this.gPrevCursor);
                        return 1;
                    }
                }

                IHNode heatNode = utilitiesNode.FindNode(utility + "/Output/HCOOL_VALUE");
                if (heatNode != null && heatNode.Value != null)
                {
                    double heatValue = Convert.ToDouble(heatNode.Value);
                    // A positive HCOOL_VALUE is taken as a utility that supplies heat. It cannot
                    // be paired with a heater stream that is already on the hot side, and a
                    // negative value cannot be paired with one on the cold side.
                    if (this.side == "HOT" && heatValue > 0)
                    {
                        MessageBox.Show(WpfMMDialogResources.ConvertTo_bothHot, this.title, MessageBoxButtons.OK);
                        SetCursor(this.gPrevCursor);
                        return 1;
                    }

                    if (this.side == "COLD" && heatValue < 0)
                    {
                        MessageBox.Show(WpfMMDialogResources.ConvertTo_bothCold, this.title, MessageBoxButtons.OK);
                        SetCursor(this.gPrevCursor);
                        return 1;
                    }
                }
            }

            IHNode feedPort = pNode.FindNode("Ports/F(IN)");
            // The exchanger side has only one inlet stream per side, so more than one feed cannot
            // be mapped.
            if (feedPort != null && feedPort.Elements.Count > 1)
            {
                MessageBox.Show(WpfMMDialogResources.ConvertTo_Multip_Feeds, this.title);
                SetCursor(this.gPrevCursor);
                return 1;
            }

            IHNode hsNodeIn = pNode.FindNode("Ports/HS(IN)");
            IHNode hsNodeOut = pNode.FindNode("Ports/HS(OUT)");
            // Heat streams have no matching port on the exchanger, so they are dropped if the user
            // agrees to continue.
            if ((hsNodeIn != null && hsNodeIn.Elements.Count > 0) || (hsNodeOut != null && hsNodeOut.Elements.Count > 0))
            {
                if (MessageBox.Show(WpfMMDialogResources.ConvertTo_Heat_Stream, this.title, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    SetCursor(this.gPrevCursor);
                    return 1;
                }
            }

            try
            {
                IHNode connection = pNode.FindNode("Connections");

                IHNodeCol cols = connection.Elements;
                if (cols != null)
                {
                    // Reads the block's own name from the node's default value.
                    string blockName = pNode[Type.Missing];
                    this.streamList.Clear();
                    for (int i = 0; i < cols.Count; i++)
                    {
                        string streamName = cols.get_Label(0, i, Type.Missing);
                        // Only streams that list this block in their own connections are kept. The
                        // stored port is the stream's end, and blockPort is the heater port it
                        // joins.
                        IHNode streamConnection = pNode.FindNode("../../Streams/" + streamName + "/Connections/" + blockName);
                        if (streamConnection != null)
                        {
                            StreamConnection stream = new StreamConnection();
                            IHNode streamNode = connection.FindNode(streamName);

                            stream.streamName = streamName;
                            stream.blockName = blockName;
                            // The port on the stream is kept but is not used in PostConvert.
                            stream.streamPort = streamConnection.Value.ToString();
                            stream.blockPort = streamNode.Value.ToString();
                            this.streamList.Add(stream);
                        }
                    }
                }

                // Read the variable information
                this.variableList.Clear();
                IHNode specOptNode = pNode.FindNode("Input/SPEC_OPT");
                this.pspec = false;
                int typeIndex = 0;
                string spec = "";
                if (specOptNode != null)
                {
                    ConvertData convertData = new ConvertData();
                    convertData.varName = "SPEC";
                    // If SPEC_OPT has no value, this line throws and the conversion is reported as
                    // impossible.
                    spec = specOptNode.Value.ToString().ToUpper();
                    // These specs all have pressure as one of the two specified values. In that
                    // case the heater's input pressure is copied, not its calculated pressure.
                    if (spec == "TP" || spec == "PDT" || spec == "PV" || spec == "PD" || spec == "PDEGSUP" || spec == "PDEGSUB" || spec == "PQ")
                    {
                        //pspec==true: Heater block runs Pressure specifications where as Heatx always runs TP specs 
                        //If any of the following specs are selected then we need to remove HeaterConverter Pressure flash control parameters as Pressure was set as one of the imp specs.
                        this.pspec = true;
                    }

                    if (spec == "TP" || spec == "TV" || spec == "TD" || spec == "TDPPARM" || spec == "TQ")
                    {
                        typeIndex = 0;
                        if (this.side == "HOT")
                        {
                            convertData.Value = "T-HOT";
                        }
                        else
                        {
                            convertData.Value = "T-COLD";
                        }
                    }
                    else if (spec == "PD" || spec == "DDPPARM" || spec == "PQ")
                    {
                        typeIndex = 1;
                        convertData.Value = "DUTY";
                    }
                    else if (spec == "PDT" || spec == "DTV" || spec == "DTD" || spec == "DTDPPARM" || spec == "DTQ")
                    {
                        typeIndex = 2;
                        if (this.side == "HOT")
                        {
                            convertData.Value = "DECR-HOT";
                        }
                        else
                        {
                            convertData.Value = "INCR-COLD";
                        }
                    }
                    else if (spec == "PDEGSUB" || spec == "DEGSUBDPPARM")
                    {
                        typeIndex = 3;
                        convertData.Value = "DEGSUB-HOT";
                    }
                    else if (spec == "PDEGSUP" || spec == "DEGSUPDPPARM")
                    {
                        typeIndex = 4;
                        convertData.Value = "DEGSUP-COLD";
                    }
                    else if (spec == "PV" || spec == "VDPPARM")
                    {
                        typeIndex = 5;
                        if (this.side == "HOT")
                        {
                            convertData.Value = "VFRAC-HOT";
                        }
                        else
                        {
                            convertData.Value = "VFRAC-COLD";
                        }
                    }

                    this.variableList.Add(convertData);
                }

                // Every name in varNames is added even when its node is missing, which leaves a
                // null Value. This keeps the list layout fixed, and PostConvert relies on that
                // layout by index.
                for (int i = 0; i < varNames.Count(); i++)
                {
                    ConvertData convertData = new ConvertData();
                    convertData.varName = varNames[i];
                    string targetPath = "Input/" + varNames[i];
                    IHNode targetData = pNode.FindNode(targetPath);

                    if (targetData != null)
                    {
                        convertData.Value = targetData.Value;
                    }

                    this.variableList.Add(convertData);
                }

                // The three name arrays are parallel: heater name i maps to the hot or cold heatx
                // name at the same index, so they must stay the same length and order.
                for (int i = 0; i < heaterVarNames.Count(); i++)
                {
                    ConvertData convertData = new ConvertData();
                    if (this.side == "HOT")
                    {
                        convertData.varName = heatxVarNamesHot[i];
                    }
                    else
                    {
                        convertData.varName = heatxVarNamesCold[i];
                    }

                    string targetPath = "Input/" + heaterVarNames[i];
                    IHNode targetData = pNode.FindNode(targetPath);
                    if (targetData != null)
                    {
                        convertData.Value = targetData.Value;
                    }

                    this.variableList.Add(convertData);
                }
                // Now read the variables which have unit information
                this.varWithUnitList.Clear();
                ConvertData unitData = new ConvertData();
                if (this.side == "HOT")
                {
                    unitData.varName = "PRES_HOT";
                }
                else
                {
                    unitData.varName = "PRES_COLD";
                }

                string presPath = "Input/PRES";
                // If pressure is not part of the spec, the calculated block pressure is carried
                // over instead of the input pressure field.
                if (this.pspec == false)
                {
                    presPath = "Output/B_PRES";
                }

                IHNode targetPres = pNode.FindNode(presPath);
                if (targetPres != null)
                {
                    unitData.Value = targetPres.Value;
                    unitData.Units = Convert.ToInt16(targetPres.get_AttributeValue(HAP_UNITCOL, Type.Missing));
                }

                this.varWithUnitList.Add(unitData);

                unitData = new ConvertData();
                unitData.varName = "VALUE";
                // typeIndex selects the heater field holding the spec value: 0 TEMP, 1 DUTY, 2
                // DELT, 3 DEGSUB, 4 DEGSUP, 5 VFRAC. If the spec matches no branch, it stays 0 and
                // TEMP is read.
                string valuePath = "Input/" + this.heaterVarWithUnit[typeIndex];
                // For a PQ spec the duty comes from the calculated result (QCALC), not from an
                // input field. This is the same value that chose the side in the first place.
                if (spec == "PQ")
                {
                    valuePath = "Output/QCALC";
                }

                IHNode valueNode = pNode.FindNode(valuePath);
                if (valueNode != null)
                {
                    //// we need to input the name of the last unit you entered.
                    Object tempVal = valueNode.Value;
                    // A value that is not a double, for example an unset one, becomes NaN instead
                    // of throwing, so the VALUE entry is still added.
                    double valueData = Convert.ToDouble(tempVal is double ? tempVal : double.NaN);
                    // Indexes 1 to 4 are DUTY, DELT, DEGSUB and DEGSUP, the signed quantities.
                    // They are stored in the display unit read from the unit column. TEMP (0) and
                    // VFRAC (5) keep their value as is.
                    if (typeIndex > 0 && typeIndex < 5)
                    {
                        int inputUnit = Convert.ToInt32(valueNode.get_AttributeValue(HAP_UNITROW, Type.Missing));
                        int displayUnit = Convert.ToInt32(valueNode.get_AttributeValue(HAP_UNITCOL, Type.Missing));
                        // Keeps the magnitude as entered and only takes its sign from the value
                        // converted to unit set 1, so a negative duty or temperature change is
                        // stored as positive. For example, an entered -500 whose converted value
                        // is below zero becomes 500 on the new block.
                        unitData.Value = HelperFuncs.ConvertValue(inputUnit, valueData, displayUnit, 1) < 0 ? -valueData : valueData;
                        unitData.Units = Convert.ToInt16(displayUnit);
                    }
                    else
                    {
                        unitData.Value = valueData;
                        unitData.Units = Convert.ToInt16(valueNode.get_AttributeValue(HAP_UNITCOL, Type.Missing));
                    }
                }

                this.varWithUnitList.Add(unitData);

                // Read the ordinary variable information
                this.commonVarList1.Clear();
                for (int i = 0; i < commonVarNames1.Count(); i++)
                {
                    ConvertData convertData = new ConvertData();
                    convertData.varName = commonVarNames1[i];
                    string targetPath = "Input/" + commonVarNames1[i];
                    IHNode targetData = pNode.FindNode(targetPath);
                    if (targetData != null && targetData.Value != null)
                    {
                        convertData.Value = targetData.Value;
                        // Unlike the lists above, only values that are present are stored, so this
                        // list can be shorter than commonVarNames1.
                        this.commonVarList1.Add(convertData);
                    }
                }

                this.commentList.Clear();
                IHNode targetComment = pNode.FindNode("Comments");
                IHNodeCol commentCol = targetComment.Elements;
                if (commentCol != null && commentCol.Count > 0)
                {
                    for (int rowIndex = 0; rowIndex < commentCol.Count; rowIndex++)
                    {
                        ConvertData convertData = new ConvertData();
                        convertData.varName = rowIndex.ToString();
                        // A comment row with no value is skipped, so later rows move up and the
                        // row numbers are not kept.
                        IHNode rowData = targetComment.Elements[rowIndex, Type.Missing, Type.Missing, Type.Missing, Type.Missing];
                        if (rowData != null)
                        {
                            if (rowData.Value != null)
                            {
                                convertData.Value = rowData.Value;
                                this.commentList.Add(convertData);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failed to get the data from base block
                MessageBox.Show(WpfMMDialogResources.ConvertTo_CannotBeConverted, this.title);
                SetCursor(this.gPrevCursor);
                // Rethrows with only the message, so the original exception type and stack trace
                // are not kept.
                throw new Exception(e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Changes the blocks port name to heaterconverter's port name appropriately
        /// </summary>
        /// <param name="pNode">The p node.</param>
        public void PostConvert(IHNode pNode)
        {
            // Set stream information
            IHNode portNode = pNode.FindNode("Ports");
            string portName = "";
            for (int i = 0; i < this.streamList.Count; i++)
            {
                portName = "";
                StreamConnection stream = this.streamList[i] as StreamConnection;
                // Only the heater feed F(IN) and product P(OUT) ports are mapped. Streams on any
                // other port are not connected to the new block.
                if (stream.blockPort == "F(IN)")
                {
                    if (this.side == "HOT")
                    {
                        portName = "H(IN)";
                    }
                    else
                    {
                        portName = "C(IN)";
                    }
                }
                else if (stream.blockPort == "P(OUT)")
                {
                    if (this.side == "HOT")
                    {
                        portName = "H(OUT)";
                    }
                    else
                    {
                        portName = "C(OUT)";
                    }
                }

                if (!string.IsNullOrEmpty(portName))
                {
                    string streamName = stream.streamName;
                    // Throws if the exchanger has no port of this name. There is no try block here
                    // to catch that.
                    IHNodeCol col = portNode.FindNode(portName).Elements;
                    if (col != null)
                    {
                        col.Add(streamName, null, null, null, null);
                    }
                }
            }

            // Set the variable information which has no unit
            IHNode dataNode = null;
            int count = this.variableList.Count;
            int heaterStart = count - heaterVarNames.Count();
            for (int i = 0; i < count; i++)
            {
                ConvertData convertData = this.variableList[i] as ConvertData;
                dataNode = pNode.FindNode("Input/" + convertData.varName);
                // A value the new block rejects is skipped, so one bad field does not stop the
                // rest from being copied.
                try
                {
                    if (dataNode != null && convertData.Value != null)
                    {
                        dataNode.Value = convertData.Value;
                    }
                    else if (dataNode != null && convertData.Value == null && i - heaterStart > 4 && i - heaterStart < 11)
                    {
                        // some values have to be cleared explicitly on the new block: heaterVarNames 5
                        // to 10, OPSETNAME to TRUE_COMPS
                        dataNode.Value = convertData.Value;
                    }
                }
                catch
                {
                }
            }

            // Set the variable information which has unit
            count = this.varWithUnitList.Count;
            for (int i = 0; i < count; i++)
            {
                ConvertData convertData = this.varWithUnitList[i] as ConvertData;
                dataNode = pNode.FindNode("Input/" + convertData.varName);
                try
                {
                    if (dataNode != null && convertData.Value != null)
                    {
                        // The value and its unit are written together so the number is read in the
                        // unit it was taken in.
                        dataNode.SetValueAndUnit(convertData.Value, convertData.Units, Type.Missing);
                    }
                }
                catch
                {
                }
            }

            // Set the ordinary variable information 
            count = this.commonVarList1.Count;
            for (int i = 0; i < count; i++)
            {
                ConvertData convertData = this.commonVarList1[i] as ConvertData;
                dataNode = pNode.FindNode("Input/" + convertData.varName);

                try
                {
                    if (dataNode != null && convertData.Value != null)
                    {
                        dataNode.Value = convertData.Value;
                    }
                }
                catch
                {
                }
            }

            // Set the comment information
            count = this.commentList.Count;
            for (int i = 0; i < count; i++)
            {
                ConvertData convertData = this.commentList[i] as ConvertData;

                dataNode = pNode.FindNode("Comments");
                try
                {
                    if (dataNode != null && convertData.Value != null)
                    {
                        // insert the row
                        dataNode.Elements.InsertRow(0, i);
                        // set value for the row
                        dataNode.Elements[i, Type.Missing, Type.Missing, Type.Missing, Type.Missing].Value = convertData.Value;
                    }
                }
                catch
                {
                }
            }

            // To restore the cursor to its previous state.
            SetCursor(this.gPrevCursor);
        }
    }
}
