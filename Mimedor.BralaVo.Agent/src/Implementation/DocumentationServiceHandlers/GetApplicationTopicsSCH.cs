using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.DocumentationService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.Api;
using Newtonsoft.Json;

namespace Mimedor.BralaVo.Agent.Implementation.DocumentationServiceHandlers;

/// <summary>
/// Handler for <see cref="DocumentationService.GetApplicationTopics"/>
/// </summary>
public class GetApplicationTopicsSCH
{
    private readonly ISolutionContext _solutionContext;

    /// <summary>
    /// Initializes a new instance of <see cref="GetApplicationTopicsSCH>"/>
    /// </summary>
    public GetApplicationTopicsSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    /// <summary>
    /// Handler for <see cref="DocumentationService.GetApplicationTopics"/>
    /// </summary>
    public async Task<List<DocumentationTopicDto>> Handle(string applicationId, string contextId, CancellationToken cancellationToken = default)
    {
        // Topics are collected in module order and then file order; nothing is sorted or
        // deduplicated, so the same topic can appear twice.
        var application = _solutionContext.GetApplication(applicationId);
        var applicationTopics = new List<DocumentationTopicDto>();

        // Currently we're only considering topics coming from modules. We may or may not decide to load other topics
        foreach (var module in application.Modules)
        {
            // We can't assume that the module will exist since the user _may_ be in the process of upgrading/downgrading
            var moduleContentPath = Path.Combine(_solutionContext.Solution.ModulesCacheAbsolutePath, $"{module.ModuleId}.{module.Version}", "content");
            // A module whose cache folder is missing is skipped quietly and adds no topics.
            if (!Directory.Exists(moduleContentPath))
            {
                continue;
            }

            // Only the top level of the content folder is searched, matching file names that end
            // in "documentation.json" with case ignored. Files are read fully up front, before any
            // of them is parsed.
            var docJsonFiles = Directory
                .EnumerateFiles(moduleContentPath)
                .Where(fileName => fileName.EndsWith("documentation.json", System.StringComparison.InvariantCultureIgnoreCase))
                .Select(fileName => (fileName, fileContents: FileSystem.ReadAllText(fileName)))
                .ToArray();

            foreach (var docFile in docJsonFiles)
            {
                // Bad JSON throws and fails the whole request. A file that holds the JSON literal
                // null gives a null result here.
                var result = JsonConvert.DeserializeObject<DocumentationFile>(docFile.fileContents);
                applicationTopics.AddRange(result.Topics.Select(x => DocumentationTopicDto.Create(x.Title, x.Description, x.IconUrl, x.Href, x.Tags, x.Priority, x.ContextIds)));
            }
        }

        return applicationTopics;
    }

    public class DocumentationFile
    {
        /// <summary>
        /// Defaults are empty so a file without "Topics", ContextIds or Tags still maps without
        /// null collections.
        /// </summary>
        public DocumentationTopic[] Topics { get; set; } = [];
    }

    public class DocumentationTopic
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string Href { get; set; }
        public int? Priority { get; set; }
        public List<string> ContextIds { get; set; } = new List<string>();
        public List<string> Tags { get; set; } = new List<string>();
    }
}
