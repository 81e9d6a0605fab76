/*
 * Gives a project-bound template output a byte-array result taken from the template's binary
 * rendering.
 */
using System;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates.Outputs
{
    internal class ProjectTemplateBinaryOutput : ProjectTemplateOutput, ITemplateBinaryOutput
    {
        private readonly IBinaryTemplate _binaryTemplate;

        public ProjectTemplateBinaryOutput(IOutputTargetManager project, ITemplate template) : base(project, template)
        {
            // Null when the template does not implement IBinaryTemplate. GenerateBinary then fails
            // inside its try and surfaces as the wrapping exception.
            _binaryTemplate = template as IBinaryTemplate;
        }

        public byte[] GenerateBinary()
        {
            try
            {
                var content = _binaryTemplate.RunBinaryTemplate();
                if (content == null)
                {
                    throw new Exception("RunTemplate() returned null");
                }

                return content;
            }
            catch (Exception exception)
            {
                // Null content and any template failure are rethrown with the template's text in
                // the message and the cause as the inner exception.
                throw new Exception("Error occurred in Template: " + Template, exception);
            }
        }
    }
}
