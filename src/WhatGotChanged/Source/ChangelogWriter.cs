/*
 * Renders a SourceDiffer.DiffResult as a Markdown changelog. WriteTableChangelog builds a header
 * table of versions and scan time, then adds either a no-changes note or one body chosen by
 * DetailLevel, and saves the text with a single File.WriteAllText call. The three body writers
 * share only the StringBuilder they append to, and they read the Change list without altering it.
 * Simple counts method changes per class and lists added and removed types, Detailed lists each
 * change by member name, and Full adds the stored code bodies inside csharp fences.
 */
namespace WhatGotChanged.Source
{
    using BepInEx;
    using BepInEx.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    
    using static WhatGotChanged.Source.SourceDiffer;
    
    public static partial class ChangelogWriter
    {
        /// <summary>
        /// Selects which body WriteTableChangelog renders. A value outside these three matches no
        /// switch case, so the file gets only the header table.
        /// </summary>
        public enum DetailLevel
        {
            Simple,    // Just count changes per class
            Detailed,  // Each class with list of changes (no code)
            Full       // Full class name + all changes with actual code/signatures
        }

        // -------------------- FORMATTED OUTPUT --------------------

        public static void WriteTableChangelog(string outputFile, string modName,
            string oldVersion, string newVersion, string installedVersion, bool isUpdate,
            DiffResult diff, DetailLevel detailLevel = DetailLevel.Simple)
        {
            var sb = new StringBuilder();
            // Local clock time, not UTC, in a sortable year-month-day form with a 24-hour clock.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            sb.AppendLine("# " + modName + " — What Changed?");
            sb.AppendLine();
            sb.AppendLine("| Property | Value |");
            sb.AppendLine("| -------- | ----- |");
            sb.AppendLine("| Mod | " + modName + " |");
            sb.AppendLine("| Compared | **" + oldVersion + " -> " + newVersion + "** |");
            sb.AppendLine("| Installed | " + installedVersion + " |");
            sb.AppendLine("| Update Available | " + (isUpdate ? "Yes" : "No (latest)") + " |");
            sb.AppendLine("| Scan Time | " + now + " |");
            sb.AppendLine();

            // With an empty diff the body writers never run. A diff that holds only Field or
            // Property changes still goes through the switch below.
            if (diff.Changes.Count == 0)
            {
                sb.AppendLine("> No source code changes detected between versions.");
                sb.AppendLine("> This may indicate metadata-only changes (assets, plugins, etc).");
            }
            else
            {
                switch (detailLevel)
                {
                    case DetailLevel.Simple:
                        WriteTableSimple(sb, diff);
                        break;
                    case DetailLevel.Detailed:
                        WriteTableDetailed(sb, diff);
                        break;
                    case DetailLevel.Full:
                        WriteTableFull(sb, diff);
                        break;
                }
            }

            // Overwrites any existing file at outputFile, writing UTF-8 without a byte order mark.
            File.WriteAllText(outputFile, sb.ToString());
        }

        private static void WriteTableSimple(StringBuilder sb, DiffResult diff)
        {
            // Added, Removed and Modified methods all count alike, so a class with one added and
            // two modified methods shows 3.
            var grouped = new Dictionary<string, int>();

            // Use Method-type changes only (skip fields/properties)
            foreach (var c in diff.Changes)
            {
                if (c.Type != ChangeType.Method) continue;
                if (grouped.TryGetValue(c.ClassName, out var count))
                    grouped[c.ClassName] = count + 1;
                else
                    grouped[c.ClassName] = 1;
            }

            var totalMethodChanges = grouped.Values.Sum();
            // grouped.Count is the number of classes with at least one method change. Type-level
            // additions and removals are not part of the total.
            sb.AppendLine("## Changes (" + totalMethodChanges + " method changes across " + grouped.Count + ")");
            sb.AppendLine();

            // Show structural changes (added/removed entire classes) first
            var structuralChanges = diff.Changes.Where(c => c.Type == ChangeType.Type).ToList();
            if (structuralChanges.Any(c => c.Kind == ChangeKind.Added))
            {
                sb.AppendLine("### New Classes");
                foreach (var c in structuralChanges)
                {
                    if (c.Kind == ChangeKind.Added)
                        sb.AppendLine("- **" + c.ClassName + "** (new)");
                }
                sb.AppendLine();
            }

            if (structuralChanges.Any(c => c.Kind == ChangeKind.Removed))
            {
                sb.AppendLine("### Removed Classes");
                foreach (var c in structuralChanges)
                {
                    if (c.Kind == ChangeKind.Removed)
                        sb.AppendLine("- **" + c.ClassName + "** (removed)");
                }
                sb.AppendLine();
            }

            // One heading per class, in dictionary enumeration order, with no member detail.
            // "change" becomes "changes" only when the count is above 1.
            foreach (var kvp in grouped)
            {
                sb.AppendLine("### " + kvp.Key + " (" + kvp.Value + " method change" + (kvp.Value > 1 ? "s" : "") + ")");
            }
        }

        private static void WriteTableDetailed(StringBuilder sb, DiffResult diff)
        {
            // GroupBy keeps groups in order of first appearance. A Type change, keyed by its full
            // name, usually forms its own group and gets a heading with no bullet, because the
            // switch has no Type case.
            var grouped = diff.Changes.GroupBy(c => c.ClassName);

            foreach (var group in grouped)
            {
                sb.AppendLine("### " + group.Key);
                sb.AppendLine();

                foreach (Change c in group)
                {
                    switch (c.Type)
                    {
                        case ChangeType.Method:
                            sb.AppendLine("- " + (c.Kind == ChangeKind.Added ? "**new method**" : c.Kind == ChangeKind.Removed ? "**removed method**" : "**modified method**") + " `" + c.MemberName + "`");
                            break;
                        case ChangeType.Field:
                            // Any kind other than Added reads as removed; SourceDiffer emits only
                            // Added and Removed for fields and properties.
                            var fieldType = c.Kind == ChangeKind.Added ? "new field" : "removed field";
                            sb.AppendLine("- **" + fieldType + "** `" + c.MemberName + "`");
                            break;
                        case ChangeType.Property:
                            var propType = c.Kind == ChangeKind.Added ? "new property" : "removed property";
                            sb.AppendLine("- **" + propType + "** `" + c.MemberName + "`");
                            break;
                    }
                }
                sb.AppendLine();
            }
        }

        private static void WriteTableFull(StringBuilder sb, DiffResult diff)
        {
            var grouped = diff.Changes.GroupBy(c => c.ClassName);

            foreach (var group in grouped)
            {
                sb.AppendLine("### " + group.Key);
                sb.AppendLine();

                foreach (Change c in group)
                {
                    // Every change gets a label and a fence, including Type, Field and Property
                    // entries. Their NewBody is empty, so their fence holds one blank line.
                    sb.AppendLine((c.Kind == ChangeKind.Added ? "**NEW** " : c.Kind == ChangeKind.Removed ? "**REMOVED** " : "**MODIFIED** ") + "`" + c.MemberName + "`");
                    sb.AppendLine("```csharp");

                    // For Removed and Added kinds, the code we want is in NewBody (Removed parse result)
                    // For Modified, we want NewBody as the current signature
                    var newCode = c.NewBody;
                    // Only Modified changes take this branch. Removed ones are built with an empty
                    // OldBody and the removed code in NewBody, so that code prints alone.
                    if (!string.IsNullOrWhiteSpace(c.OldBody) && c.Kind != ChangeKind.Added)
                    {
                        // Show: old code (for context) then new code
                        sb.AppendLine("--- OLD ---");
                        sb.AppendLine(c.OldBody);
                        sb.AppendLine("--- NEW ---");
                    }
                    sb.AppendLine(newCode);
                    sb.AppendLine("```");
                    sb.AppendLine();
                }
            }
        }
    }
}
