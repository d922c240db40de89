using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Draviria.VisualStudio.Knit.Interface;
namespace Draviria.VisualSudio.Knit.Extension
{
    /// <summary>
    /// This class shows what is necessary to write an extension step.
    /// </summary>
    public class ExtensionStep : IExecutableStep
    {
        #region IExecutableStep Members
        /// <summary>
        /// Implement the interface.
        /// </summary>
        /// <param name="knittingMachine">Access to the knitter</param>
        /// <param name="skein">Access to the build script</param>
        /// <param name="parameters">Parameter settings from the build script</param>
        /// <returns>Flow control directive</returns>
        public string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
        {
            //Obtain the settings
            string message = "Hello World from the extension step";
            // A present key replaces the default even if its value is null or empty, so the
            // message box may show no text; only a missing key keeps the greeting.
            if (parameters.ContainsKey("message"))
            {
                message = parameters["message"];
            }

            // display the message
            MessageBox.Show(message);
            // return to the assemmbler
            return "continue";
        }
        #endregion
    }
}
