/*
 * An ASP.NET web part that displays two free-text fields, pre-processing and post-processing, as
 * labelled blocks. The constructor seeds the title and description from the constants. Title and
 * Description are overridden only to attach per-user personalization and editor attributes. The
 * two processing strings live in private fields, are edited through shared-scope properties, and
 * are written out by Render.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.ComponentModel;

namespace Draviria.VisualStudio.Knit.SampleProject
{
    [Serializable]
    public class TestWebPart : WebPart
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so TITLE and DESCRIPTION serve both
        /// the constructor and the DefaultValue attributes below.
        /// </summary>
        public const string TITLE = "Knit Test Web Part";
        public const string DESCRIPTION = "A web part used to unit test the Knit Share Point 2007 solution generation logic";

        private string m_preProcessing;
        private string m_postProcessing;

        public TestWebPart()
        {
            base.Title = TITLE;
            base.Description = DESCRIPTION;
        }

        /// <summary>
        /// User scope keeps a separate edited title for each user. The processing properties below
        /// use Shared scope, so one value applies to all users.
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.User)]
        [DefaultValue(TITLE)]
        public override string Title
        {
            get { return base.Title; }
            set { base.Title = value; }
        }

        [DefaultValue(DESCRIPTION)]
        [Personalizable(PersonalizationScope.User)]
        [WebBrowsable(true)]
        public override string Description
        {
            get { return base.Description; }
            set { base.Description = value; }
        }

        /// <summary>
        /// Defaults to null. Render turns a null value into an empty pre block.
        /// </summary>
        [DefaultValue(null)]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Pre Processing")]
        [WebDescription("Enter any C# code to perform pre processing here")]
        public string PreProcessing
        {
            get { return m_preProcessing; }
            set { m_preProcessing = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Post Processing")]
        [WebBrowsable(true)]
        [WebDescription("Enter any C# code to perform post processing here")]
        [DefaultValue(null)]
        public string PostProcessing
        {
            get { return m_postProcessing; }
            set { m_postProcessing = value; }
        }

        public void DoSomeStuff(int a, string b, bool c)
        {

        }

        #region Overrides

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // RenderEndTag closes the most recently opened tag, so the order closes br at once,
            // then pre, then p. WriteEncodedText HTML-encodes the entered code so it shows as text
            // and is not parsed as markup.
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.WriteEncodedText("Pre-Processing:");
            writer.RenderBeginTag(HtmlTextWriterTag.Br);
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Pre);
            writer.WriteEncodedText(m_preProcessing ?? string.Empty);
            writer.RenderEndTag();
            writer.RenderEndTag();

            // This block repeats the structure above for the post-processing text.
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.WriteEncodedText("Post-Processing:");
            writer.RenderBeginTag(HtmlTextWriterTag.Br);
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Pre);
            writer.WriteEncodedText(m_postProcessing ?? string.Empty);
            writer.RenderEndTag();
            writer.RenderEndTag();          
        }
        #endregion
    }
}
