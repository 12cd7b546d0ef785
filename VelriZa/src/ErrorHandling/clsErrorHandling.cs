/*
 * Formats an exception and its inner-exception chain as text or XML and sends it to the event log,
 * a message box or an XML error file. The text form feeds the message box and clsEventLog; the two
 * XML overloads write the same fields, one streaming into a new file, one building nodes to append
 * to a loaded file. HandleErrors picks the outputs from clsState.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using VelriZa.State;

namespace VelriZa.ErrorHandling
{
	[ComVisible(false)]
	public static class clsErrorHandling
	{
		public static string BuildExceptionDetails(Exception ex, string message = "")
		{
			// An empty message marks the outermost call, which gets the header with the event
			// time. Any non-empty message, whether passed by a caller or by the recursion below,
			// is kept as the prefix and followed by an Inner Exception heading.
			if(message == "")
			{
				message = "Exception";
				message += "\r\nEvent Time: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
				message += "\r\nDetails\r\n";
			}
			else
			{
				message += "\r\n\tInner Exception";
			}

			message += "\r\n\tError Code: " + ex.GetType().ToString();
			message += "\r\n\tMessage: " + ex.Message;
			message += "\r\n\tTarget Site: " + (ex.TargetSite == null ? "None" : ex.TargetSite.ToString());
			message += "\r\n\tStack Trace: " + (ex.StackTrace == null ? "None" : ex.StackTrace.ToString());
			message += "\r\n";

			if(ex.InnerException != null)
			{
				// The recursion passes the text built so far, so each inner exception is appended
				// after its outer one, one block per level.
				message = BuildExceptionDetails(ex.InnerException, message);
			}

			return message;
		}

		public static void BuildXMLExceptionDetails(XmlTextWriter wr, Exception ex)
		{
			// Writes no root element, so the caller must have one open. Each inner exception is
			// nested in an InnerException element inside its parent's Exception element.
			wr.WriteStartElement("Exception");
			wr.WriteElementString("EventTime", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			wr.WriteElementString("ErrorCode", ex.GetType().ToString());
			wr.WriteElementString("Message", ex.Message);
			wr.WriteElementString("TargetSite", ex.TargetSite == null ? "None" : ex.TargetSite.ToString());
			wr.WriteElementString("StackTrace", ex.StackTrace == null ? "None" : ex.StackTrace.ToString());

			if (ex.InnerException != null)
			{
				wr.WriteStartElement("InnerException");
				BuildXMLExceptionDetails(wr, ex.InnerException);
				wr.WriteEndElement();
			}

			wr.WriteEndElement();
		}

		public static XmlNode BuildXMLExceptionDetails(XmlDocument doc, Exception ex)
		{
			XmlNode ndException = doc.CreateElement("Exception");

			// Event Time

			XmlNode ndEventTime = doc.CreateElement("EventTime");
			ndEventTime.InnerText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

			ndException.AppendChild(ndEventTime);

			// Error Code

			XmlNode ndErrorCode = doc.CreateElement("ErrorCode");
			ndErrorCode.InnerText = ex.GetType().ToString();

			ndException.AppendChild(ndErrorCode);

			// Message

			XmlNode ndMessage = doc.CreateElement("Message");
			ndMessage.InnerText = ex.Message;

			ndException.AppendChild(ndMessage);

			// Target Site

			XmlNode ndTargetSite = doc.CreateElement("TargetSite");
			ndTargetSite.InnerText = ex.TargetSite == null ? "None" : ex.TargetSite.ToString();

			ndException.AppendChild(ndTargetSite);

			// Stack Trace

			XmlNode ndStackTrace = doc.CreateElement("StackTrace");
			ndStackTrace.InnerText = ex.StackTrace == null ? "None" : ex.StackTrace.ToString();

			ndException.AppendChild(ndStackTrace);

			if (ex.InnerException != null)
			{
				XmlNode ndInnerException = doc.CreateElement("InnerException");
				XmlNode ndEx = BuildXMLExceptionDetails(doc, ex.InnerException);
				ndInnerException.AppendChild(ndEx);

				ndException.AppendChild(ndInnerException);
			}

			return ndException;
		}

		public static void DisplayError(Exception ex, string message = "")
		{
			string strMessage = string.Empty;

			strMessage = BuildExceptionDetails(ex, message);

			MessageBox.Show(strMessage, "System Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void HandleErrors(ref clsState state, Exception ex, string message = "")
		{
			if(!string.IsNullOrEmpty(state.EventLog) && !string.IsNullOrEmpty(state.EventSource))
			{
				clsEventLog.WriteError(ref state, ex, message);
			}

			if(state.DisplayErrors)
			{
				DisplayError(ex, message);
			}
		}

		public static void WriteErrorXML(string path, Exception ex)
		{
			try
			{
				// A new file gets an ErrorLog root holding the first Exception; FileMode.Append
				// creates the missing file.
				if(!File.Exists(path))
				{
					using (FileStream fs = new FileStream(path, FileMode.Append))
					{
						using (XmlTextWriter wr = new XmlTextWriter(fs, System.Text.Encoding.ASCII))
						{
							wr.Formatting = Formatting.Indented;
							wr.WriteStartElement("ErrorLog");

							BuildXMLExceptionDetails(wr, ex);

							wr.WriteEndElement();
						}
					}
				}
				else
				{
					XmlDocument xmldoc = new XmlDocument();
					// A null resolver stops Load from fetching external resources referenced by
					// the file.
					xmldoc.XmlResolver = null;

					xmldoc.Load(path);

					// The file's root element must be ErrorLog; otherwise root is null and the
					// append throws, and the empty catch below discards that along with any other
					// I/O or parse failure.
					XmlNode root = xmldoc.SelectSingleNode("ErrorLog");

					XmlNode ndException = BuildXMLExceptionDetails(xmldoc, ex);

					root.AppendChild(ndException);

					xmldoc.Save(path);
				}
			}
			catch
			{

			}
		}

	}
}
