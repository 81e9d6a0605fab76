/*
 * Adapts a template to the output interface. Metadata comes from the template once and is cached
 * in normalized form, and generation runs the template and removes leading whitespace.
 */
using System;
using Mimedor.Exceptions;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates
{
    internal class TemplateOutput : ITemplateOutput
    {
        private IFileMetadata _fileMetadata;

        public ITemplate Template { get; }
        
        /// <summary>
        /// Computed on first access and reused afterwards, so GetMetadata runs at most once per
        /// instance.
        /// </summary>
        public IFileMetadata FileMetadata => _fileMetadata ?? (_fileMetadata = Template.GetMetadata().NormalizePaths());

        public string CorrelationId
        {
            get
            {
                // Null when the custom metadata has no CorrelationId entry.
                FileMetadata.CustomMetadata.TryGetValue("CorrelationId", out var value);
                return value;
            }
        }


        public TemplateOutput(ITemplate template)
        {
            Template = template ?? throw new ArgumentNullException(nameof(template));
        }

        public bool CanRunTemplate()
        {
            return Template.CanRunTemplate();
        }

        public string GenerateOutput()
        {
            try
            {
                string content = Template.RunTemplate()?.TrimStart();

                if (content == null)
                {
                    throw new Exception("RunTemplate() returned null");
                }

                return content;
            }
            catch (ElementException)
            {
                // ElementException goes up unchanged with its stack. Every other failure,
                // including a null result, is wrapped with the template's text.
                throw;
            }
            catch (Exception exception)
            {
                throw new Exception("Error occurred in Template: " + Template, exception);
            }
        }
    }
}
