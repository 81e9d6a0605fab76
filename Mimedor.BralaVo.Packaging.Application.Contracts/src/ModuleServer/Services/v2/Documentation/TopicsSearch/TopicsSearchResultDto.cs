/*
 * One documentation topic in a search page: a Guid id, its module, title, description, link, icon,
 * and lists of context ids and tags.
 */
using System;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

public class TopicsSearchResultDto
{
    public TopicsSearchResultDto()
    {
        // Four strings get null!. IconUrl, ContextIds and Tags also start null, so the lists are
        // not empty collections by default.
        ModuleId = null!;
        Title = null!;
        Description = null!;
        Href = null!;
    }

    public Guid Id { get; set; }
    public string ModuleId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Href { get; set; }
    public string IconUrl { get; set; }
    public List<string> ContextIds { get; set; }
    public List<string> Tags { get; set; }

    public static TopicsSearchResultDto Create(
        Guid id,
        string moduleId,
        string title,
        string description,
        string href,
        string iconUrl,
        List<string> contextIds,
        List<string> tags)
    {
        return new TopicsSearchResultDto
        {
            Id = id,
            ModuleId = moduleId,
            Title = title,
            Description = description,
            Href = href,
            IconUrl = iconUrl,
            ContextIds = contextIds,
            Tags = tags
        };
    }
}
