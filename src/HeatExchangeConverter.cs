/*
 * Converts an Aspen Plus block of the type given to the constructor into a HEATX block by
 * capturing data from the old block and writing it onto the new one. PreConvert shows a wait
 * cursor, then reads the block's stream connections and two fixed lists of input variables into
 * instance lists. PostConvert, on the same instance, reattaches each saved stream to the matching
 * port, writes the saved values back and restores the saved cursor. The instance lists are the
 * only state that carries data from PreConvert to PostConvert.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AspenTech.AspenPlus.APConvert;
using AspenTech.AspenPlus.Happ;

namespace HeatExchanger
{
	[ComVisible(false)]
	public class HeatExchangeConverter : IAPBlockConverter
	{
		/// <summary>
		/// Attribute column read with get_AttributeValue to get the unit code of an input value.
		/// </summary>
		private const int HAP_UNITCOL = 3;

		/// <summary>
		/// Win32 system cursor ids, passed to LoadCursor with a null instance handle to load the
		/// built-in cursor.
		/// </summary>
		enum CursorName
		{
			IDC_ARROW = 32512,
			IDC_WAIT = 32514
		}

		[DllImport("user32")]
		private static extern IntPtr SetCursor(IntPtr hCursor);
		[DllImport("user32")]
		private static extern IntPtr LoadCursor(IntPtr hInstance, CursorName lpCursorName);
		private IntPtr gHourglassCursor;	// handle to cursor object
		private IntPtr gPrevCursor;			// handle to saved cursor object

		/// <summary>
		/// Plain inputs copied by value; the order matters because PostConvert pairs variableList
		/// entries with this array by index.
		/// </summary>
		private string[] varNames = 
		{
			"MODE", "PROGRAM_MODE", "INPUT_FILE", "SPEC", "VALUE", "SPECUN", "SAV_ANA_PARM", "SAV_CLD_STRM", "SAV_DSG_PARM", "SAV_HOT_STRM", 
			"HGENERATE", "CGENERATE", "HUPDATE", "CUPDATE", "HINDP_DEV", "CINDP_DEV", "HCTYPE", "CCTYPE", "HOT_PFACTOR", "HOT_FFACTOR", "COLD_PFACTOR", "COLD_FFACTOR", 
			"1NPHASE", "1PHASE", "1FREEWAT", "1FMAXIT", "1FTOL", 
			"2NPHASE", "2PHASE", "2FREEWAT", "2FMAXIT", "2FTOL", 
			"HOPSET", "COPSET", "HCHEMISTRY", "CCHEMISTRY", "HFREE_WATER", "CFREE_WATER", "HHENRY_COMPS", "CHENRY_COMPS", "HTRUE_COMPS", "CTRUE_COMPS", "HSOLU_WATER", "CSOLU_WATER",
			"FOUL_OPTION", "FOUL_RATIO"
		};
		private string[] varWithUnit = 
		{
			"HOT_FOULING", "HOT_MAX_DP", "HOT_FILM", "COLD_FOULING", "COLD_MAX_DP", "COLD_FILM"
		};

		private ArrayList streamList;
		private ArrayList variableList;
		private ArrayList varWithUnitList;
		/// <summary>
		/// Missing.Value, passed wherever a COM call's optional argument is left out.
		/// </summary>
		private object force;

		private string convertType;

		private class StreamConnection
		{
			public string streamName;
			public string streamPort;
			public string blockName;
			public string blockPort;
		}

		private class ConvertData
		{
			public string varName;
			public object Value;
			public short Units;
			public object force = Missing.Value;
		}

		/// <summary>
		/// The type string sets the source type, the description text and the MODE value chosen in
		/// PreConvert.
		/// </summary>
		public HeatExchangeConverter(string type)
		{
			convertType = type;

			streamList = new ArrayList();
			variableList = new ArrayList();
			varWithUnitList = new ArrayList();
			force = Missing.Value;
		}

		public string BaseDestinationType
		{
			get { return "HEATX"; }
		}

		public string BaseSourceType
		{
			get { return convertType.ToUpper(); }
		}

		public string Description
		{
			get { return ("Converts Aspen Plus " + convertType + " model into a Heatx model."); }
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
			get { return "Aspen Heatx"; }
		}

		public void PreConvert(IHNode pNode)
		{
			gHourglassCursor = LoadCursor(IntPtr.Zero, CursorName.IDC_WAIT);
			gPrevCursor = SetCursor(gHourglassCursor);

			// Returning here leaves the wait cursor set until PostConvert, which finds empty lists,
			// so no streams or inputs are restored.
			if (pNode == null)
			{
				MessageBox.Show("pNode is not available.");
				return;
			}

			MessageBox.Show("Converter will not convert the external data outside of " + convertType + " block.");

			//Get all the stream ports and connected stream.
			try
			{
				IHNode connNode = pNode.FindNode("Connections");
				IHNodeCol port = connNode.Elements;
				if (port != null)
				{
					// The node's default indexer gives the block name, used to find this block's
					// entry under each stream.
					string blockName = pNode[force];
					streamList.Clear();
					for (int i = 0; i < port.Count; i++)
					{
						//Process the stream which connect to this block
						string streamName = port.get_Label(0, i, force);
						// Climbs two levels from the block to the Streams folder; only streams
						// that list this block in their own Connections are kept.
						IHNode streamConnection = pNode.FindNode("../../Streams/" + streamName + "/Connections/" + blockName);
						//If we found the stream connect to this block, get informations
						if (streamConnection != null)
						{
							StreamConnection stream = new StreamConnection();
							IHNode blockPortNode = connNode.FindNode(streamName);
							stream.streamName = streamName;
							stream.blockName = blockName;
							stream.streamPort = (string)streamConnection.get_Value(force);
							// The block-side value is the port name that PostConvert later matches
							// against the new block's ports.
							stream.blockPort = (string)blockPortNode.get_Value(force);
							streamList.Add(stream);
						}
					}
				}

				//Get all the variable data.
				variableList.Clear();
				for (int i = 0; i < varNames.Count(); i++)
				{
					ConvertData cData = new ConvertData();
					cData.varName = varNames[i];
					// Index 0 is MODE, which is never read from the block; the comparison is
					// case-sensitive, so "Aerotran" gives "AEROTRAN-RIG" while "AEROTRAN" gives
					// "HETRAN-RIG".
					if (i == 0)
					{
						if (convertType.CompareTo("Aerotran") == 0)
							cData.Value = "AEROTRAN-RIG";
						else
							cData.Value = "HETRAN-RIG";
					}
					else
					{
						string varPath = "Input/" + varNames[i];
						IHNode varNode = pNode.FindNode(varPath);
						if (varNode != null)
							cData.Value = varNode.get_Value(force);
					}
					// Added even when the input node is absent (Value stays null), so list
					// positions keep matching varNames.
					variableList.Add(cData);
				}

				//Get all the variable value with unit data.
				varWithUnitList.Clear();
				for (int i = 0; i < varWithUnit.Count(); i++)
				{
					ConvertData cData = new ConvertData();
					cData.varName = varWithUnit[i];
					string varPath = "Input/" + varWithUnit[i];
					IHNode varNode = pNode.FindNode(varPath);
					if (varNode != null)
					{
						cData.Value = varNode.get_Value(force);
						// Units stays 0 when the node is absent.
						cData.Units = Convert.ToInt16(varNode.get_AttributeValue(HAP_UNITCOL, force));
					}

					varWithUnitList.Add(cData);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Cannot convert to Heatx");
				SetCursor(gPrevCursor);
				// Rethrows a plain Exception carrying only the original message, after restoring
				// the cursor.
				throw new Exception(e.Message);
			}
		}

		public void PostConvert(IHNode pNode)
		{
			IHNode newPorts = pNode.FindNode("Ports");
			IHNodeCol port = newPorts.Elements;
			if (port != null)
			{
				for (int i = 0; i < streamList.Count; i++ )
				{
					StreamConnection stream = streamList[i] as StreamConnection;
					for (int j = 0; j < port.Count; j++)
					{
						string blockPort = port.get_Label(0, j, force);
						// Port names must match exactly, and only the first matching port receives
						// the stream.
						if (blockPort.CompareTo(stream.blockPort) == 0)
						{
							string portName = stream.streamName;
							IHNodeCol portStreams = newPorts.FindNode(blockPort).Elements;
							if (portStreams != null)
							{
								// Adding the stream name under the port is what connects the
								// stream to the new block.
								portStreams.Add(portName, null, null, null, null);
							}
							break;
						}
					}
				}
			}


			IHNode varNode = null;
			int numberOfVariables = variableList.Count;
			for (int i = 0; i < numberOfVariables; i++)
			{
				// Looks up the name by index in varNames, which relies on PreConvert having built
				// variableList in that same order.
				varNode = pNode.FindNode("Input/" + varNames[i]);
				if (varNode != null)
				{
					ConvertData cData = variableList[i] as ConvertData;
					varNode.set_Value(cData.force, cData.Value);
				}
			}
			numberOfVariables = varWithUnitList.Count;
			for (int i = 0; i < numberOfVariables; i++)
			{
				varNode = pNode.FindNode("Input/" + varWithUnit[i]);
				if (varNode != null)
				{
					ConvertData cData = varWithUnitList[i] as ConvertData;
					// Sets value and unit code together, so the number keeps the unit it had in
					// the old block.
					varNode.SetValueAndUnit(cData.Value, cData.Units, cData.force);
				}
			}

			// Restores the cursor saved in PreConvert; if PreConvert was not called first, the
			// saved handle was never set.
			SetCursor(gPrevCursor);
		}
	}
}
