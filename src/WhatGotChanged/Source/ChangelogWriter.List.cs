/*
 * Builds a markdown changelog from a SourceDiffer.DiffResult and writes it to a file in a single
 * call. WriteChangelog emits a header, an optional update notice, a timestamp and a separator,
 * then either a no-code-changes line or a body chosen by DetailLevel. The body writers share
 * GroupByClass, so classes appear in the same order at every level. Simple prints per-class
 * counts, Detailed lists members grouped by kind, and Full adds method code, running modified
 * bodies through an LCS line diff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WhatGotChanged.Source
{
    public static partial class ChangelogWriter
    {
        /// <summary>
        /// Writes a markdown changelog to the specified file path.
        /// </summary>
        public static void WriteChangelog(
            string outputPath,
            string modName,
            string oldVersion,
            string newVersion,
            string installedVersion,
            bool hasUpdate,
            SourceDiffer.DiffResult diff,
            DetailLevel level)
        {
            // The document is built in memory and written once at the end; File.WriteAllText
            // replaces any existing file at outputPath.
            var sb = new StringBuilder();

            // Header
            sb.AppendLine($"# {modName}");
            sb.AppendLine($"`v{oldVersion}` → `v{newVersion}`");
            sb.AppendLine();

            // An empty or null installedVersion suppresses the notice even when hasUpdate is true.
            if (hasUpdate && !string.IsNullOrEmpty(installedVersion))
            {
                sb.AppendLine($"> ⚠ **Update available:** you have `v{installedVersion}`, latest is `v{newVersion}`");
                sb.AppendLine();
            }

            // DateTime.Now is local time, so repeated runs on the same diff produce different
            // output.
            sb.AppendLine($"*Generated {DateTime.Now:yyyy-MM-dd HH:mm}*");
            sb.AppendLine();
            sb.AppendLine("---");
            sb.AppendLine();

            // An empty change list bypasses all three detail levels.
            if (diff.Changes.Count == 0)
            {
                sb.AppendLine("No code changes — metadata/asset update only.");
                sb.AppendLine();
            }
            else
            {
                // A DetailLevel outside these three cases writes no body, leaving only the header
                // and separator.
                switch (level)
                {
                    case DetailLevel.Simple:
                        WriteSimple(sb, diff);
                        break;
                    case DetailLevel.Detailed:
                        WriteDetailed(sb, diff);
                        break;
                    case DetailLevel.Full:
                        WriteFull(sb, diff);
                        break;
                }
            }

            File.WriteAllText(outputPath, sb.ToString());
        }

        private static IEnumerable<IGrouping<string, SourceDiffer.Change>> GroupByClass(SourceDiffer.DiffResult diff)
        {
            // Changes keep their original order within each class, while groups are sorted by
            // class name with the default string comparer.
            return diff.Changes.GroupBy(c => c.ClassName).OrderBy(g => g.Key);
        }

        private static void WriteSimple(StringBuilder sb, SourceDiffer.DiffResult diff)
        {
            foreach (var group in GroupByClass(diff))
            {
                // A type-level change overrides the member counts for that class; any Kind other
                // than Added is reported as "removed".
                var typeChange = group.FirstOrDefault(c => c.Type == SourceDiffer.ChangeType.Type);
                if (typeChange != null)
                {
                    sb.AppendLine($"- **{group.Key}**: {(typeChange.Kind == SourceDiffer.ChangeKind.Added ? "new" : "removed")} type");
                    continue;
                }

                // Parts appear in this fixed order, and field or property modifications are not
                // counted, so a class with only those gets no line at all. For example, 2 added
                // methods and 1 removed field give "2 method(s) added, 1 field(s) removed".
                var parts = new List<string>();
                AddIfAny(group, SourceDiffer.ChangeType.Method, SourceDiffer.ChangeKind.Added, "method(s) added", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Method, SourceDiffer.ChangeKind.Modified, "method(s) changed", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Method, SourceDiffer.ChangeKind.Removed, "method(s) removed", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Field, SourceDiffer.ChangeKind.Added, "field(s) added", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Field, SourceDiffer.ChangeKind.Removed, "field(s) removed", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Property, SourceDiffer.ChangeKind.Added, "property(s) added", parts);
                AddIfAny(group, SourceDiffer.ChangeType.Property, SourceDiffer.ChangeKind.Removed, "property(s) removed", parts);

                if (parts.Count > 0)
                    sb.AppendLine($"- **{group.Key}**: {string.Join(", ", parts)}");
            }
            sb.AppendLine();
        }

        private static void WriteDetailed(StringBuilder sb, SourceDiffer.DiffResult diff)
        {
            foreach (var group in GroupByClass(diff))
            {
                sb.AppendLine($"### {group.Key}");
                sb.AppendLine();

                // Each group is filtered three times, so added, removed and modified members
                // appear in that order whatever their original order.
                foreach (var c in group.Where(c => c.Kind == SourceDiffer.ChangeKind.Added))
                    sb.AppendLine($"- + `{FormatMember(c)}`");
                foreach (var c in group.Where(c => c.Kind == SourceDiffer.ChangeKind.Removed))
                    sb.AppendLine($"- - `{FormatMember(c)}`");
                foreach (var c in group.Where(c => c.Kind == SourceDiffer.ChangeKind.Modified))
                    sb.AppendLine($"- ~ `{FormatMember(c)}`");

                sb.AppendLine();
            }
        }

        private static void WriteFull(StringBuilder sb, SourceDiffer.DiffResult diff)
        {
            foreach (var group in GroupByClass(diff))
            {
                sb.AppendLine($"### {group.Key}");
                sb.AppendLine();

                // Full mode keeps the group's original order instead of sorting by kind.
                foreach (var change in group)
                {
                    string symbol = KindSymbol(change.Kind);
                    sb.AppendLine($"**{symbol} {FormatMember(change)}**");

                    // Only methods get code blocks; field, property and type changes print just
                    // their heading line.
                    if (change.Type == SourceDiffer.ChangeType.Method)
                    {
                        if (change.Kind == SourceDiffer.ChangeKind.Modified)
                        {
                            WriteLineDiff(sb, change.OldBody, change.NewBody);
                        }
                        else
                        {
                            // SourceDiffer keeps the text of added and removed methods alike in
                            // NewBody. An empty body prints no code block.
                            string body = change.NewBody;
                            if (!string.IsNullOrEmpty(body))
                            {
                                sb.AppendLine("```csharp");
                                // Every kind other than Added gets the '-' prefix here.
                                string prefix = change.Kind == SourceDiffer.ChangeKind.Added ? "+" : "-";
                                // Splitting on '\n' leaves any '\r' at line ends, and lines are
                                // printed unchanged.
                                foreach (var line in body.Split('\n'))
                                    sb.AppendLine($"{prefix} {line}");
                                sb.AppendLine("```");
                            }
                        }
                    }

                    sb.AppendLine();
                }
            }
        }

        /// <summary>
        /// Simple line-level diff using LCS (Longest Common Subsequence).
        /// </summary>
        private static void WriteLineDiff(StringBuilder sb, string oldBody, string newBody)
        {
            // dp[i, j] ends up holding the LCS length of oldLines[i..] and newLines[j..], filled
            // from the bottom-right corner; row m and column n stay zero. Lines compare after
            // Trim, so indentation-only changes count as equal, and matched lines print the new
            // text.
            var oldLines = oldBody.Split('\n');
            var newLines = newBody.Split('\n');

            int m = oldLines.Length;
            int n = newLines.Length;

            var dp = new int[m + 1, n + 1];
            for (int i = m - 1; i >= 0; i--)
                for (int j = n - 1; j >= 0; j--)
                    dp[i, j] = oldLines[i].Trim() == newLines[j].Trim()
                        ? dp[i + 1, j + 1] + 1
                        : Math.Max(dp[i + 1, j], dp[i, j + 1]);

            sb.AppendLine("```diff");
            int oi = 0, ni = 0;
            // Each step advances at least one index, so the loop ends within m + n steps. On a
            // tie, '+' is emitted before '-'. For example, with old [a, b] and new [a, c], a
            // matches; then dp[1, 2] = 0 >= dp[2, 1] = 0, so "+ c" is printed and then "- b".
            while (oi < m || ni < n)
            {
                if (oi < m && ni < n && oldLines[oi].Trim() == newLines[ni].Trim())
                {
                    sb.AppendLine($"  {newLines[ni]}");
                    oi++;
                    ni++;
                }
                else if (ni < n && (oi >= m || dp[oi, ni + 1] >= dp[oi + 1, ni]))
                {
                    sb.AppendLine($"+ {newLines[ni]}");
                    ni++;
                }
                else if (oi < m)
                {
                    sb.AppendLine($"- {oldLines[oi]}");
                    oi++;
                }
            }
            sb.AppendLine("```");
        }

        /// <summary>
        /// Any kind other than Added or Removed, including Modified, maps to "~".
        /// </summary>
        private static string KindSymbol(SourceDiffer.ChangeKind kind)
        {
            switch (kind)
            {
                case SourceDiffer.ChangeKind.Added: return "+";
                case SourceDiffer.ChangeKind.Removed: return "-";
                default: return "~";
            }
        }

        private static string FormatMember(SourceDiffer.Change change)
        {
            // The enum name is lowercased with the current culture, so Method becomes "method:
            // Name".
            string kindStr = change.Type.ToString().ToLower();
            return $"{kindStr}: {change.MemberName}";
        }

        private static void AddIfAny(IGrouping<string, SourceDiffer.Change> group, SourceDiffer.ChangeType type,
            SourceDiffer.ChangeKind kind, string label, List<string> parts)
        {
            // A zero count adds nothing, so only the categories that are present are listed.
            int count = group.Count(c => c.Type == type && c.Kind == kind);
            if (count > 0)
                parts.Add($"{count} {label}");
        }
    }
}
