/*
 * Same binary generation as the project-bound variant, for a template output with no project
 * attached.
 */
using System;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates.Outputs
{
    internal class TemplateBinaryOutput : TemplateOutput, ITemplateBinaryOutput
    {
        private readonly IBinaryTemplate _binaryTemplate;

        public TemplateBinaryOutput(ITemplate template) : base(template)
        {
            // Null when the template is not an IBinaryTemplate, in which case GenerateBinary
            // reports a wrapped failure.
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
                // Unlike GenerateOutput in TemplateOutput, this also wraps ElementException
                // instead of rethrowing it as is.
                throw new Exception("Error occurred in Template: " + Template, exception);
            }
        }
    }
}
