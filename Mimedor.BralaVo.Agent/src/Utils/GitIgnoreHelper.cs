/*
 * Appends Mimedor-specific ignore patterns to a folder's .gitignore, creating the file when it is
 * absent and writing only the lines not already present.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Utils
{
    internal class GitIgnoreHelper
    {
        private const string GitIgnoreComment = "# Mimedor Architect";

        private static readonly string[] SolutionGitIgnoreEntries =
        {
            "**/.mimedor/*"
        };

        private static readonly string[] ApplicationGitIgnoreEntries =
        {
            "**/.mimedor/*",
            "!*.application.output.log"
        };

        public static void AddForApplication(string folder)
        {
            EnsureEntriesPresent(folder, ApplicationGitIgnoreEntries);
        }

        public static void AddForSolution(string folder)
        {
            EnsureEntriesPresent(folder, SolutionGitIgnoreEntries);
        }

        private static void EnsureEntriesPresent(string folder, IReadOnlyCollection<string> entries)
        {
            var gitignorePath = Path.Join(folder, ".gitignore");
            var existingContent = File.Exists(gitignorePath)
                ? File.ReadAllLines(gitignorePath).ToList()
                : Enumerable.Empty<string>().ToList();

            // Matching is exact and line by line, so a pattern with different spacing or casing
            // counts as missing and gets added.
            var newEntries = entries.Except(existingContent).ToArray();

            if (!newEntries.Any())
            {
                return; // No new entries to add
            }

            if (newEntries.Length == entries.Count && existingContent.Count != 0)
            {
                existingContent.Add(string.Empty); // Add space before our section
            }

            // Checking for the marker keeps a repeat setup, after the entries were removed by
            // hand, from writing a second header.
            if (newEntries.Length == entries.Count && !existingContent.Contains(GitIgnoreComment)) // Only add on first-time setup
            {
                existingContent.Add(GitIgnoreComment);
                existingContent.Add(string.Empty);
            }

            existingContent.AddRange(newEntries);
            File.WriteAllLines(gitignorePath, existingContent);
        }
    }
}
