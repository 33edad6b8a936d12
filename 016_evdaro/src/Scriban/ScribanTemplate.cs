/*
 * Wraps a parsed Scriban template bound to a ScribanContext. Problems are reported through
 * HasErrors and ErrorMessages or as returned text rather than thrown.
 */
using System;
using Scriban;

namespace evdaro.Scriban
{
    public class ScribanTemplate
    {
        private ScribanContext _scribanContext;
        public Template Template { get; }

        public ScribanTemplate(ScribanContext scribanContext, string str)
        {
            this._scribanContext = scribanContext;

            // A parse error leaves HasErrors set and the parser messages in ErrorMessages, and the
            // trial render below is skipped.
            Template = Template.Parse(str);
            HasErrors = Template.HasErrors;
            ErrorMessages = Template.Messages.ToString();


            if (HasErrors == false)
            {
                try
                {
                    // A trial render whose output is thrown away, so runtime errors show up in
                    // HasErrors before Render is called.
                    Template.Render(_scribanContext._templateContext);
                }
                catch (Exception exc)
                {
                    HasErrors = true;
                    ErrorMessages = exc.Message;
                }
            }
        }

        public string ErrorMessages { get; set; }
        public bool HasErrors { get; set; }

        /// <summary>
        /// Renders against the current state of the shared context. A failure returns the exception
        /// message with a prefix in place of the output.
        /// </summary>
        public string Render()
        {
            try
            {
                return Template.Render(_scribanContext._templateContext);
            }
            catch (Exception exc)
            {
                return "Render Exeption: " + exc.Message;
            }
        }
    }
}
