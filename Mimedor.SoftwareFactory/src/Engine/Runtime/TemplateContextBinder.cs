using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mimedor.Templates;
using Mimedor.Utils;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    /// <summary>
    /// Handles the binding of any template elements to Design elements so that they are updated with the latest changed
    /// </summary>
    public class TemplateContextBinder
    {
        /// <summary>
        /// Default Constructor - used for Unit Tests
        /// </summary>
        public TemplateContextBinder()
        {
        }

        /// <summary>
        /// Binds the bound Template FileName and Location to the underlying Context
        /// </summary>
        /// <param name="bindingContext">The Smart Mapping Design top level Context</param>
        /// <param name="fileMetadata">The <see cref="IFileMetadata"/> metadata being read and updated</param>
        public void Bind(ITemplateBindingContext bindingContext, IFileMetadata fileMetadata)
        {
            // File name is bound before location, and both before custom metadata; each is only
            // reassigned when substitution actually changed it.
            string updatedFileName = ReplaceVariables(bindingContext, fileMetadata.FileName);
            if (updatedFileName != fileMetadata.FileName)
            {
                fileMetadata.FileName = updatedFileName;
            }

            string updatedLocationInProject = ReplaceVariables(bindingContext, fileMetadata.LocationInProject);
            if (updatedLocationInProject != fileMetadata.LocationInProject)
            {
                fileMetadata.LocationInProject = updatedLocationInProject;
            }

            // custom metadata is allowed to be updated via the response for external tools/extensions to use
            foreach (string key in new List<string>(fileMetadata.CustomMetadata.Keys))
            {
                var originalValue = fileMetadata.CustomMetadata[key];
                string updatedValue = ReplaceVariables(bindingContext, originalValue);
                if (updatedValue != originalValue)
                {
                    fileMetadata.CustomMetadata[key] = updatedValue;
                }
            }
        }

        /// <summary>
        /// Tries the path from the root model first, then again under "Model.", so "${Name}" can
        /// match either a root member or Model.Name.
        /// </summary>
        private string Resolve(ITemplateBindingContext bindingContext, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception("value can not be null");
            }
            object context = ResolveVariable(bindingContext, value);

            if (context == null)
            {
                context = ResolveVariable(bindingContext, $"Model.{value}");
            }

            // An unresolved variable throws rather than leaving the placeholder, so one bad name
            // aborts binding of the whole file.
            if (context == null)
            {
                throw new Exception("Unable to resolve " + value + " no Context found");
            }
            return context.ToString();
        }

        /// <summary>
        /// Walks a dotted path one member at a time; a missing member logs a warning and yields
        /// null, which Resolve then treats as unresolved.
        /// </summary>
        private static object ResolveVariable(ITemplateBindingContext bindingContext, string value)
        {
            string[] pathNodes = value.Split('.');
            object currentModel = bindingContext.GetRootModel();
            for (var index = 0; index < pathNodes.Length; index++)
            {
                var accessor = FastMember.ObjectAccessor.Create(currentModel);
                try
                {
                    currentModel = accessor[pathNodes[index]];
                }
                catch (ArgumentOutOfRangeException)
                {
                    Log.Warning("Unable to resolve template bound variable " + value + " on " + currentModel.GetType().Name);
                    return null;
                }
            }

            return currentModel;
        }

        /// <summary>
        /// Replaces the variables in a string using the supplied resolver function
        /// Replacements are variables of the form ${Variable.Expression} anywhere in the text
        /// </summary>
        /// <param name="bindingContext">The Smart Mapping Design top level Context</param>
        /// <param name="original">The original string to replace variables from</param>
        /// <returns>The new string with replaced variables</returns>
        public string ReplaceVariables(ITemplateBindingContext bindingContext, string original)
        {
            // Null, empty and whitespace-only strings are returned unchanged, so metadata without
            // a value passes through.
            if (string.IsNullOrWhiteSpace(original))
            {
                return original;
            }

            // Only word characters and dots are allowed inside the braces; "${a-b}" contains "${"
            // but does not match, so it is left as written.
            var regex = RegexCache.Get(@"\${[\w\.]+}");
            if (original.IndexOf("${") > -1)
            {
                var replacedValue = new StringBuilder(original);
                MatchCollection matches = regex.Matches(original);
                // Matches are replaced from last to first so earlier match indexes stay valid
                // after the text length changes; for "${A}/${B}" the "${B}" at index 5 is replaced
                // before "${A}" at index 0.
                for (int i = matches.Count - 1; i >= 0; i--)
                {
                    Match match = matches[i];

                    replacedValue.Remove(match.Index, match.Length);
                    // Strips the leading "${" and trailing "}", so "${Model.Name}" resolves
                    // "Model.Name".
                    string replacement = Resolve(bindingContext, match.Value.Substring(2, match.Length - 3));

                    replacedValue.Insert(match.Index, replacement);
                }

                return replacedValue.ToString();
            }

            return original;
        }
    }
}
