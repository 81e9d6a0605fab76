/*
 * Builds an in-memory Lucene index over the model elements of every application in a solution and
 * answers name and type-reference searches against it. LoadSolution resets all state, creates the
 * directory, analyzer and single IndexWriter, indexes each application through
 * IndexApplicationMetadata, and registers a folder watcher that deletes and re-indexes that
 * application when its folder changes. Every indexed item passes through AddOrUpdateType, which
 * keeps a dictionary from element id to RegisteredElement in step with one Lucene document per id,
 * and that document stores only the id. SearchTypes opens a fresh reader on the directory for each
 * call, so it sees only committed changes, and turns each hit back into its dictionary entry.
 * LoadSolution must run before SearchTypes, since the directory and analyzer are created there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using RegisteredElement = Mimedor.BralaVo.Agent.FastSearch.RegisteredElement;

namespace Mimedor.BralaVo.Agent.FastSearch
{
    /// <summary>
    /// Holds one index and registry at a time; each LoadSolution call replaces them, and the folder
    /// watcher callbacks keep updating them between loads.
    /// </summary>
    public class FastSearchService : IFastSearchService
    {
        /// <summary>
        /// Holds the whole index in memory; SearchTypes opens a new reader on it for every query.
        /// </summary>
        private RAMDirectory _directory;
        private Analyzer _analyzer;
        /// <summary>
        /// The only writer; every add and delete goes through it, and changes become visible to
        /// searches only after Commit.
        /// </summary>
        private IndexWriter _writer;
        /// <summary>
        /// Maps an element id (the empty string when the id is null) to its full record;
        /// SearchTypes resolves each hit through it by the stored Id field, so every indexed
        /// document needs an entry here.
        /// </summary>
        private readonly Dictionary<string, RegisteredElement> _elementRegistry = new();
        /// <summary>
        /// Set for the duration of LoadSolution so that a second, overlapping load is rejected.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Created anew on each load; ClearCache unsubscribes all of its folder callbacks.
        /// </summary>
        private FolderWatcher _folderWatcher;

        /// <summary>
        ///     Uses a regular expression to match the words of Pascal Case names.
        /// </summary>
        private readonly Regex _pascalCaseRegex = new Regex(@"([A-Z][a-z0-9_]*)", RegexOptions.Compiled);

        /// <summary>
        /// Releases the analyzer and writer, stops folder notifications and empties the registry,
        /// leaving IsLoaded false; LoadSolution calls it first so a reload starts with fresh
        /// objects and no watchers left over from the previous load.
        /// </summary>
        public void ClearCache()
        {
            _analyzer?.Dispose();
            _writer?.Dispose();
            _folderWatcher?.UnsubscribeAll();
            _elementRegistry.Clear();

            _isLoading = false;
            IsLoaded = false;
        }

        public IEnumerable<ApplicationMetadataIndexingStats> LoadSolution(Services.Api.ISolutionContext solutionContext)
        {
            // The flag is reset in the finally block below, so a load that throws does not block
            // later loads.
            if (_isLoading)
            {
                throw new Exception("Loading is already in progress");
            }

            ClearCache();

            var stats = new List<ApplicationMetadataIndexingStats>();
            _isLoading = true;

            try
            {
                _directory = new RAMDirectory();
                // StandardAnalyzer tokenizes and lowercases the TextFields; the empty stop-word
                // set keeps short common words such as "a" or "the" searchable instead of dropping
                // them.
                _analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48, CharArraySet.Empty);
                var config = new IndexWriterConfig(LuceneVersion.LUCENE_48, _analyzer);
                _writer = new IndexWriter(_directory, config);

                _elementRegistry.Clear();

                _folderWatcher = new FolderWatcher();

                foreach (var application in solutionContext.GetApplications())
                {
                    var indexingStats = IndexApplicationMetadata(application);
                    // The callback fetches the current application from the context by its id,
                    // removes all of that application's documents by ApplicationId and indexes it
                    // again, then commits so the next search sees the result; the stats from this
                    // re-index are discarded.
                    _folderWatcher.Subscribe(application.Id, application.DirectoryPath, () =>
                    {
                        ClearApplicationMetadata(application.Id);
                        IndexApplicationMetadata(solutionContext.GetApplication(application.Id));
                        _writer.Commit();
                    });

                    stats.Add(indexingStats);
                }

                // A single commit after all applications makes the initial index visible to
                // DirectoryReader.Open in SearchTypes.
                _writer.Commit();
            }
            finally
            {
                _isLoading = false;
                // IsLoaded is set here even when indexing throws, since this runs in finally.
                IsLoaded = true;
            }

            return stats;
        }

        internal void ClearApplicationMetadata(string applicationId)
        {
            // ApplicationId is indexed as an untokenized StringField, so this term matches the id
            // exactly and removes every document of that application. The registry entries stay in
            // place and are replaced as AddOrUpdateType re-adds the same ids.
            _writer.DeleteDocuments(new Term("ApplicationId", applicationId));
        }

        /// <summary>
        /// Results come in three groups, each capped at maxResults, so the list can hold up to
        /// three times maxResults entries: exact name matches, then name prefix matches, then the
        /// parsed relaxed query, with documents already found skipped.
        /// </summary>
        public List<RegisteredElement> SearchTypes(string searchText, string referenceTypeId = null, int maxResults = 30)
        {
            // A reference type id alone is enough to search, since it can match by TypeReferenceId
            // with no text.
            if (referenceTypeId == null && string.IsNullOrWhiteSpace(searchText))
            {
                return new List<RegisteredElement>();
            }

            // Text that parses as a GUID is treated as an element id and looked up directly,
            // bypassing the index and ignoring referenceTypeId. The lookup uses the text as typed,
            // so a braced or differently cased GUID finds nothing unless the stored id has that
            // exact form.
            if (Guid.TryParse(searchText, out _))
            {
                if (_elementRegistry.TryGetValue(searchText, out var registeredElement))
                {
                    return new List<RegisteredElement> { registeredElement };
                }

                return new List<RegisteredElement>();
            }

            using var reader = DirectoryReader.Open(_directory);
            var searcher = new IndexSearcher(reader);
            // Only Name serves as the default field for unqualified terms; the query string built
            // below qualifies every term with its field.
            var fields = new[]
            {
                "Name",
            };

            var boosts = new Dictionary<string, float>
            {
                ["Name"] = 3f,
                ["Words"] = 2f,
                ["SpecializationType"] = 1f
            };

            var parser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, fields, _analyzer, boosts);
            var hits = new List<ScoreDoc>();

            // The text must be cleaned inside CreateLuceneSearchString, because this string
            // goes to the query parser, not the raw text.
            var luceneQueryString = CreateLuceneSearchString(searchText);
            if (referenceTypeId != null)
            {
                // With referenceTypeId "R" and text "x", the query becomes TypeReferenceId:"R" AND
                // (Name:x*), so only elements referencing R can match. The quotes make the parser
                // treat the id as a phrase, since TypeReferenceId is tokenized by the analyzer.
                // With empty text only the TypeReferenceId clause remains, and the exact and
                // prefix searches below are skipped.
                luceneQueryString = $"TypeReferenceId:\"{referenceTypeId}\" {(!string.IsNullOrWhiteSpace(luceneQueryString) ? $" AND ({luceneQueryString})" : "")}";
            }
            else
            {
                // NameExact is an untokenized StringField, so this term matches only a name equal
                // to the raw text, case included; the raw text needs no escaping because it never
                // reaches the query parser.
                hits.AddRange(searcher.Search(new TermQuery(new Term($"NameExact", searchText)), maxResults)
                    .ScoreDocs
                    .OrderBy(x => x.Score));

                // A prefix on the same field finds names that start with the text exactly as
                // typed, e.g. "Order" matches "OrderLine" but not "order"; documents from the
                // exact search are skipped.
                hits.AddRange(searcher.Search(new PrefixQuery(new Term("NameExact", searchText)), maxResults)
                    .ScoreDocs
                    .Where(x => hits.All(h => h.Doc != x.Doc))
                    .OrderBy(x => x.Score)); // Skip already added
            }

            // Secondly execute a more relaxed search, when the text leaves any terms to query
            if (!string.IsNullOrWhiteSpace(luceneQueryString))
            {
                // Parsed results are added after the name matches and skip documents already
                // found, so exact and prefix hits stay first in the list.
                hits.AddRange(searcher.Search(parser.Parse(luceneQueryString), maxResults).ScoreDocs.Where(x => hits.All(h => h.Doc != x.Doc)));
            }

            return hits.Select(hit =>
            {
                // Id is the only stored field, so the document is loaded just to read it and fetch
                // the full record from the registry.
                var node = searcher.Doc(hit.Doc);
                return _elementRegistry[node.Get("Id")];
            }).ToList();
        }

        /// <summary>
        /// Builds the relaxed query from the first term as a Name prefix, plus its Pascal Case
        /// words as Words prefixes joined by AND when it contains a capital letter. For
        /// "CustomerOrder" this gives Name:CustomerOrder* OR SpecializationType:CustomerOrder* OR
        /// (Words:Customer* AND Words:Order*). Further terms apply only as SpecializationType
        /// prefixes inside that group, so "Order Class" gives Name:Order* OR (Words:Order* AND
        /// SpecializationType:Class*). With a lowercase first term such as "order class", only
        /// Name:order* remains.
        /// </summary>
        private string CreateLuceneSearchString(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return "";
            }

            // Colons are stripped so typed text cannot name a Lucene field of its own, and the
            // query syntax left in each term is escaped. Splitting on spaces with
            // RemoveEmptyEntries means repeated spaces never produce empty terms.
            string[] searchTerms = searchText.Replace(":", "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(QueryParserBase.Escape).ToArray();
            // Text made only of spaces and colons, such as " : ", leaves no terms and yields no
            // relaxed query.
            if (searchTerms.Length == 0)
            {
                return "";
            }

            var sb = new StringBuilder($"Name:{searchTerms[0]}*");
            // The regex needs an uppercase letter to start a word, so "myOrder" yields only
            // "Order" and its leading lowercase part adds no Words clause.
            var searchTermMatches = _pascalCaseRegex.Matches(searchTerms[0]);
            if (searchTermMatches.Count > 0)
            {
                if (searchTerms.Length == 1)
                {
                    // SpecializationType is tried as an alternative only for single-term input;
                    // with more terms it becomes part of the AND group below.
                    sb.Append($" OR SpecializationType:{searchTerms[0]}*");
                }

                sb.Append(" OR (");
                sb.Append(string.Join(" AND ", searchTermMatches.Where(x => x.Success).Select(x => $"Words:{x.Value}*")));
                if (searchTerms.Length > 1)
                {
                    foreach (var searchTerm in searchTerms.Skip(1))
                    {
                        sb.Append($" AND SpecializationType:{searchTerm}*");
                    }
                }

                sb.Append(")");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Registers every searchable item of one application and returns counts and elapsed time.
        /// It covers each module setting, then, for each designer that does not provide output
        /// targets, each package's elements, association ends and stereotype definitions. Settings,
        /// elements and stereotype definitions count toward NoOfElements; each association counts
        /// once toward NoOfAssociations, even when two ends are registered.
        /// </summary>
        private ApplicationMetadataIndexingStats IndexApplicationMetadata(ApplicationPersistable application)
        {
            var sw = Stopwatch.StartNew();
            var stats = new ApplicationMetadataIndexingStats
            {
                ApplicationId = application.Id,
                ApplicationName = application.Name
            };

            foreach (var applicationSettingsGroup in application.ModuleSettingGroups)
            {
                foreach (var setting in applicationSettingsGroup.Settings)
                {
                    stats.NoOfElements++;
                    // Settings share one fixed designer id, name and icon, take their group as
                    // specialization, and reference no types, so a reference type search never
                    // returns them.
                    AddOrUpdateType(new RegisteredElement(
                        ApplicationId: application.Id,
                        ApplicationName: application.Name,
                        DesignerId: "application-settings",
                        DesignerName: "Application Settings",
                        PackageId: null, // no package
                        Location: "Application Settings",
                        ElementId: setting.Id,
                        ElementName: setting.Title,
                        ElementDisplay: setting.Title,
                        SpecializationTypeId: applicationSettingsGroup.Id,
                        SpecializationType: applicationSettingsGroup.Title,
                        TypesReferenced: Array.Empty<string>(),
                        Icon: applicationSettingsGroup.Icon,
                        DesignerIcon: new IconModelPersistable
                        {
                            Type = Common.Types.IconType.File,
                            Source = "./img/icons/shell/Configuration_256x.png"
                        }));
                }
            }

            foreach (var designer in application.GetDesigners().Where(x => !x.ProvidesOutputTargets()))
            {
                var designerSettings = designer.Settings;
                foreach (var package in designer.GetPackages(false, false))
                {
                    stats.NoOfPackages++;
                    // The predicate accepts every element, so all child elements the package
                    // returns are registered.
                    foreach (var element in package.FindChildElements(e => true))
                    {
                        stats.NoOfElements++;

                        AddOrUpdateType(new RegisteredElement(
                            ApplicationId: application.Id,
                            ApplicationName: application.Name,
                            DesignerId: designer.Id,
                            DesignerName: designer.Name,
                            PackageId: package.Id,
                            Location: package.Name,
                            ElementId: element.Id,
                            ElementName: element.Name,
                            ElementDisplay: element.Display,
                            SpecializationTypeId: element.SpecializationTypeId,
                            SpecializationType: element.SpecializationType,
                            TypesReferenced: GetReferencedTypes(element),
                            Icon: designerSettings.GetElementSettings(element.SpecializationTypeId)?.Icon,
                            DesignerIcon: designer.Icon));
                    }

                    foreach (var association in package.Associations)
                    {
                        stats.NoOfAssociations++;

                        var applicationId = application.Id;
                        var applicationName = application.Name;
                        var designerId = designer.Id;
                        var designerName = designer.Name;
                        var packageId = package.Id;
                        var packageName = package.Name;
                        var elementId = association.TargetEnd.Id;
                        var elementName = association.TargetEnd.Name;
                        var elementDisplay = association.TargetEnd.Display;
                        var elementSpecializationTypeId = association.TargetEnd.SpecializationTypeId;
                        var elementSpecializationType = association.TargetEnd.SpecializationType;
                        // The target end's references include those of the source end, so a
                        // reference type search for a type used at either end finds the target
                        // end.
                        var elementReferencedTypes = GetReferencedTypes(association.TargetEnd).Concat(GetReferencedTypes(association.SourceEnd)).ToArray();
                        // Falls back to a fixed association target icon when the designer has no
                        // settings for this association type.
                        var elementIcon = designerSettings.GetAssociationSettings(association.AssociationTypeId)?.TargetEnd.Icon ??
                                          new IconModelPersistable
                                          {
                                              Source = "./img/icons/uml/Association_Target.png",
                                              Type = Common.Types.IconType.File,
                                          };
                        AddOrUpdateType(new RegisteredElement(
                            ApplicationId: applicationId,
                            ApplicationName: applicationName,
                            DesignerId: designerId,
                            DesignerName: designerName,
                            PackageId: packageId,
                            Location: packageName,
                            ElementId: elementId,
                            ElementName: elementName,
                            ElementDisplay: elementDisplay,
                            SpecializationTypeId: elementSpecializationTypeId,
                            SpecializationType: elementSpecializationType,
                            TypesReferenced: elementReferencedTypes,
                            elementIcon,
                            DesignerIcon: designer.Icon));

                        // The source end is registered only when navigable, with no referenced
                        // types, and without changing any count.
                        if (association.SourceEnd.TypeReference.IsNavigable)
                        {
                            AddOrUpdateType(new RegisteredElement(
                                ApplicationId: application.Id,
                                ApplicationName: application.Name,
                                DesignerId: designer.Id,
                                DesignerName: designer.Name,
                                PackageId: package.Id,
                                Location: package.Name,
                                ElementId: association.SourceEnd.Id,
                                ElementName: association.SourceEnd.Name,
                                ElementDisplay: association.SourceEnd.Display,
                                SpecializationTypeId: association.SourceEnd.SpecializationTypeId,
                                SpecializationType: association.SourceEnd.SpecializationType,
                                TypesReferenced: Array.Empty<string>(),
                                Icon: designerSettings.GetAssociationSettings(association.AssociationTypeId)?.SourceEnd.Icon ??
                                                 new IconModelPersistable
                                                 {
                                                     Source = "./img/icons/uml/Association_Source.png",
                                                     Type = Common.Types.IconType.File,
                                                 },
                                DesignerIcon: designer.Icon));
                        }
                    }


                    foreach (var stereotypeDefinition in package.StereotypeDefinitions)
                    {
                        stats.NoOfElements++;

                        // Stereotype definitions reference the types they target and display them
                        // in brackets; e.g. a definition "Audit" targeting Class and Attribute
                        // displays as "Audit [Class, Attribute]".
                        AddOrUpdateType(new RegisteredElement(
                            ApplicationId: application.Id,
                            ApplicationName: application.Name,
                            DesignerId: designer.Id,
                            DesignerName: designer.Name,
                            PackageId: package.Id,
                            Location: package.Name,
                            ElementId: stereotypeDefinition.Id,
                            ElementName: stereotypeDefinition.Name,
                            ElementDisplay: stereotypeDefinition.Name + " [" + string.Join(", ", stereotypeDefinition.TargetTypes.Select(x => x.Name)) + "]",
                            SpecializationTypeId: "Stereotype Definition",
                            SpecializationType: "Stereotype Definition",
                            TypesReferenced: stereotypeDefinition.TargetTypes.Select(x => x.Id).ToArray(),
                            Icon: stereotypeDefinition.Icon,
                            DesignerIcon: designer.Icon));
                    }
                }
            }

            sw.Stop();
            stats.DurationMs = sw.ElapsedMilliseconds;
            return stats;
        }

        /// <summary>
        /// Adds one record to the registry and one document to the index under the element id,
        /// replacing any earlier entry with that id in both; the last registration of an id wins,
        /// and each id maps to one document.
        /// </summary>
        private void AddOrUpdateType(RegisteredElement typeInfo)
        {
            // A null element id is registered under the empty string, so all such elements replace
            // one another.
            var registrationKey = typeInfo.ElementId ?? "";
            if (_elementRegistry.ContainsKey(registrationKey))
            {
                _elementRegistry.Remove(registrationKey);
                // Deleting by the untokenized Id term removes the old document; without it the
                // index would keep a second document that resolves to the new registry entry.
                _writer.DeleteDocuments(new Term("Id", registrationKey));
            }

            _elementRegistry.Add(registrationKey, typeInfo);

            var doc = new Document
            {
                new StringField("Id", registrationKey, Field.Store.YES),
                new StringField("ElementId", registrationKey, Field.Store.NO),
                new StringField("ApplicationId", typeInfo.ApplicationId, Field.Store.NO),
            };

            // The name goes in twice: NameExact as one untokenized term for the exact and prefix
            // searches, and Name as analyzed tokens for the parsed query. Elements without a name
            // get neither and can only be found through other fields.
            if (typeInfo.ElementName != null)
            {
                doc.Add(new StringField("NameExact", typeInfo.ElementName, Field.Store.NO));
                doc.Add(new TextField("Name", typeInfo.ElementName, Field.Store.NO));
            }

            doc.Add(new TextField("SpecializationType", typeInfo.SpecializationType, Field.Store.NO));

            if (!string.IsNullOrWhiteSpace(typeInfo.ElementDisplay))
            {
                // Words come from the display text, not the name: a display of "OrderLine :
                // Customer" adds Order, Line and Customer as separate values.
                foreach (Match match in _pascalCaseRegex.Matches(typeInfo.ElementDisplay))
                {
                    if (match.Success)
                    {
                        doc.Add(new TextField("Words", match.Value, Field.Store.NO));
                    }
                }
            }

            // Each referenced id becomes its own TypeReferenceId value, which the reference type
            // filter in SearchTypes matches.
            foreach (var typeReference in typeInfo.TypesReferenced)
            {
                doc.Add(new TextField("TypeReferenceId", typeReference, Field.Store.NO));
            }

            // The document becomes visible to searches only after the writer commits.
            _writer.AddDocument(doc);
        }

        /// <summary>
        /// True after LoadSolution finishes and false after ClearCache.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Collects the ids of the types this element refers to. These are its type reference and
        /// generic arguments, its mapping path, and the last step of each mapped target and source
        /// path. They also include its stereotype definitions and the active stereotype property
        /// values that parse as GUIDs. Duplicates are kept.
        /// </summary>
        private string[] GetReferencedTypes(Persistence.Model.ElementPersistable element)
        {
            var result = new List<string>();
            if (element.TypeReference?.TypeId != null)
            {
                result.Add(element.TypeReference.TypeId);
            }

            if (element.TypeReference != null)
            {
                foreach (var genericArgument in element.TypeReference.GenericTypeParameters.Where(x => x.TypeId != null))
                {
                    result.Add(genericArgument.TypeId);
                }
            }

            if (element.Mapping?.Path.Any() == true)
            {
                foreach (var pathElement in element.Mapping.Path.Where(x => x.Id != null))
                {
                    result.Add(pathElement.Id);
                }
            }

            foreach (var mapping in element.Mappings)
            {
                foreach (var end in mapping.MappedEnds)
                {
                    // Only the final step of a mapped path is taken as the referenced id; earlier
                    // steps are not recorded.
                    if (end.TargetPath.Last().Id != null)
                    {
                        result.Add(end.TargetPath.Last().Id);
                    }


                    foreach (var source in end.Sources.Where(x => x.Path.Last().Id != null))
                    {
                        result.Add(source.Path.Last().Id);
                    }
                }
            }

            foreach (var stereotype in element.Stereotypes)
            {
                result.Add(stereotype.DefinitionId);
                // Only active properties whose value parses as a GUID count, so plain text values
                // are not treated as references.
                foreach (var stereotypeProperty in stereotype.Properties.Where(x => x.IsActive && Guid.TryParse(x.Value, out _)))
                {
                    result.Add(stereotypeProperty.Value);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Collects the same references as the element overload, except that association ends have
        /// no single Mapping path to include.
        /// </summary>
        private string[] GetReferencedTypes(AssociationEndPersistable element)
        {
            var result = new List<string>();
            if (element.TypeReference?.TypeId != null)
            {
                result.Add(element.TypeReference.TypeId);
            }

            if (element.TypeReference != null)
            {
                foreach (var genericArgument in element.TypeReference.GenericTypeParameters.Where(x => x.TypeId != null))
                {
                    result.Add(genericArgument.TypeId);
                }
            }

            foreach (var mapping in element.Mappings)
            {
                foreach (var end in mapping.MappedEnds)
                {
                    if (end.TargetPath.Last().Id != null)
                    {
                        result.Add(end.TargetPath.Last().Id);
                    }


                    foreach (var source in end.Sources.Where(x => x.Path.Last().Id != null))
                    {
                        result.Add(source.Path.Last().Id);
                    }
                }
            }

            foreach (var stereotype in element.Stereotypes)
            {
                result.Add(stereotype.DefinitionId);
                foreach (var stereotypeProperty in stereotype.Properties.Where(x => x.IsActive && Guid.TryParse(x.Value, out _)))
                {
                    result.Add(stereotypeProperty.Value);
                }
            }

            return result.ToArray();
        }
    }
}
