/*
 * Wraps already generated text as a project output that has no template behind it.
 */
using System;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates
{
    public class CustomOutput : Engine.IProjectOutput, Engine.ITemplateOutput
    {
        public string Content { get; }

        public IFileMetadata FileMetadata { get; }

        public IOutputTargetManager Project { get; }

        /// <summary>
        /// Null because no template produced this content, and CanRunTemplate returns true
        /// regardless.
        /// </summary>
        public ITemplate Template => null;

        /// <summary>
        /// Has no setter or initializer, so it stays null.
        /// </summary>
        public string CorrelationId { get; } 

        public CustomOutput(string content, IFileMetadata metadata, IOutputTargetManager project)
        {
            Content = content;
            FileMetadata = metadata;
            Project = project;
        }

        public bool CanRunTemplate()
        {
            return true;
        }

        /// <summary>
        /// Leading whitespace is dropped, as TemplateOutput does for rendered templates.
        /// </summary>
        public string GenerateOutput()
        {
            return Content.TrimStart();
        }
    }
}
