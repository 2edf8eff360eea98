namespace WhatGotChanged.Source
{
    using BepInEx.Logging;
    using System.Linq;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System;
    
    public static class SourceDiffer
    {
        /// <summary>
        /// Types of changes detected.
        /// </summary>
        public enum ChangeKind
        {
            Added,
            Removed,
            Modified
        }

        /// <summary>
        /// What was changed (type, method, etc).
        /// </summary>
        public enum ChangeType
        {
            Type,
            Method,
            Field,
            Property
        }

        /// <summary>
        /// Represents a single detected change with full details.
        /// </summary>
        public class Change
        {
            public ChangeKind Kind;
            public ChangeType Type;
            public string ClassName;
            public string MemberName;
            /// <summary>
            /// For added and removed methods this holds the method text; for Modified it holds the
            /// new body.
            /// </summary>
            public string NewBody;  // Full method body after change
            public string OldBody;  // Full method body before change (empty for added)

            public Change(ChangeKind kind, ChangeType type, string className, string memberName, string newBody, string oldBody = "")
            {
                Kind = kind;
                Type = type;
                ClassName = className;
                MemberName = memberName;
                NewBody = newBody;
                OldBody = oldBody;
            }
        }

        /// <summary>
        /// Represents the result of comparing two versions.
        /// </summary>
        public class DiffResult
        {
            public List<Change> Changes = new List<Change>();
        }

        /// <summary>
        /// Parsed representation of a C# class.
        /// </summary>
        private class ParsedClass
        {
            /// <summary>
            /// Methods are keyed by name plus parameter types, case-insensitively. Overloads that
            /// differ only in parameter names therefore collide, and the later one wins.
            /// </summary>
            public Dictionary<string, string> Methods = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<string> Fields = new List<string>();
            public List<string> Properties = new List<string>();
        }

        // -------------------- DIFF FUNCTION --------------------

        public static DiffResult Diff(string oldSource, string newSource, ManualLogSource log = null)
        {
            var result = new DiffResult();

            // Parse both versions into structured data
            var oldClasses = ParseSource(oldSource);
            var newClasses = ParseSource(newSource);

            if (log != null)
            {
                int oldMethods = 0, newMethods = 0, oldFields = 0, newFields = 0;
                foreach (var c in oldClasses.Values) { oldMethods += c.Methods.Count; oldFields += c.Fields.Count + c.Properties.Count; }
                foreach (var c in newClasses.Values) { newMethods += c.Methods.Count; newFields += c.Fields.Count + c.Properties.Count; }
                log.LogInfo(string.Format("    Parsed: {0}/{1} classes, {2}/{3} methods, {4}/{5} fields+props",
                    oldClasses.Count, newClasses.Count, oldMethods, newMethods, oldFields, newFields));
            }

            // Find added classes
            foreach (var kvp in newClasses)
            {
                if (!oldClasses.ContainsKey(kvp.Key))
                    result.Changes.Add(new Change(ChangeKind.Added, ChangeType.Type, kvp.Key, "", "", ""));
            }

            // Find removed classes
            foreach (var kvp in oldClasses)
            {
                if (!newClasses.ContainsKey(kvp.Key))
                    result.Changes.Add(new Change(ChangeKind.Removed, ChangeType.Type, kvp.Key, "", "", ""));
            }

            // Compare each class that exists in both
            foreach (var kvp in newClasses)
            {
                var className = kvp.Key;
                if (!oldClasses.TryGetValue(className, out var oldClass)) continue;

                DiffMembers(className, oldClass, kvp.Value, result);
            }

            return result;
        }

        private static void DiffMembers(string className, ParsedClass oldClass, ParsedClass newClass, DiffResult result)
        {
            // For "Ns.Outer.Inner" the short name is "Inner", so same-named classes in different
            // namespaces share one group in the report.
            var shortName = className.Contains(".") ? className.Substring(className.LastIndexOf('.') + 1) : className;

            // Added methods
            foreach (var kvp in newClass.Methods)
            {
                if (!oldClass.Methods.ContainsKey(kvp.Key))
                    result.Changes.Add(new Change(ChangeKind.Added, ChangeType.Method, shortName, kvp.Key, kvp.Value, ""));
            }

            // Removed methods
            foreach (var kvp in oldClass.Methods)
            {
                if (!newClass.Methods.ContainsKey(kvp.Key))
                    result.Changes.Add(new Change(ChangeKind.Removed, ChangeType.Method, shortName, kvp.Key, kvp.Value, ""));
            }

            // Modified methods (same signature, different body)
            foreach (var kvp in newClass.Methods)
            {
                if (oldClass.Methods.TryGetValue(kvp.Key, out var oldBody) && oldBody != kvp.Value)
                    result.Changes.Add(new Change(ChangeKind.Modified, ChangeType.Method, shortName, kvp.Key, kvp.Value, oldBody));
            }

            // Field diffs (set comparison)
            DiffStringSet(oldClass.Fields, newClass.Fields, ChangeType.Field, shortName, result);

            // Property diffs (set comparison)
            DiffStringSet(oldClass.Properties, newClass.Properties, ChangeType.Property, shortName, result);
        }

        private static void DiffStringSet(List<string> oldItems, List<string> newItems,
            ChangeType type, string className, DiffResult result)
        {
            // Set comparison on "type name" strings, so a type change shows up as one removal plus
            // one addition, and duplicates collapse.
            var oldSet = new HashSet<string>(oldItems, StringComparer.OrdinalIgnoreCase);
            var newSet = new HashSet<string>(newItems, StringComparer.OrdinalIgnoreCase);

            foreach (var item in newSet.Except(oldSet))
                result.Changes.Add(new Change(ChangeKind.Added, type, className, item, "", ""));

            foreach (var item in oldSet.Except(newSet))
                result.Changes.Add(new Change(ChangeKind.Removed, type, className, item, "", ""));
        }

        // -------------------- PARSER --------------------

        /// <summary>
        /// Parses C# source into a dictionary of classes by full name (namespace.Class).
        /// </summary>
        private static Dictionary<string, ParsedClass> ParseSource(string source)
        {
            var result = new Dictionary<string, ParsedClass>(StringComparer.OrdinalIgnoreCase);
            // Blank lines are dropped, so CRLF text does not produce empty entries and stored
            // bodies have no blank lines.
            var lines = source.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // State for tracking class context
            var currentNamespace = "";
            var currentFullClass = "";
            ParsedClass currentClass = null;
            // Braces are counted in raw text, including any inside strings or comments, so those
            // can throw the depth off.
            int braceDepth = 0;           // brace nesting depth (increases inside methods)
            int classBraceDepth = -1;     // brace depth of the current class body

            // Track multi-line (block) method bodies
            int methodEndDepth = -1;      // target brace depth to close a method
            List<string> methodBuffer = new List<string>(); // accumulates lines for current block method
            string currentMethodSig = "";  // signature of method being accumulated
            bool pendingTypeDecl = false;
            var outerClasses = new Stack<(ParsedClass Class, string FullName, int BraceDepth)>(); // classes a nested type sits in

            // The parser is line-based: each line updates brace depth, may open a type, may add a
            // member, and may close the current type, in that order.
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                var trimmed = line.Trim();

                // Track namespace
                if (trimmed.StartsWith("namespace "))
                    currentNamespace = trimmed.Substring("namespace ".Length).TrimEnd('{', ' ', '\t');

                // Count braces BEFORE processing class boundaries
                var opens = trimmed.Count(c => c == '{');
                var closes = trimmed.Count(c => c == '}');
                // prevBraceDepth is the depth at the start of the line, and the member and class
                // checks compare against it, not against the updated depth.
                int prevBraceDepth = braceDepth;
                braceDepth += opens - closes;

                // Detect class boundaries (let braces close BEFORE checking for new classes)
                if (pendingTypeDecl && opens > 0)
                {
                    // Class body opened on this line
                    classBraceDepth = prevBraceDepth + 1;
                    pendingTypeDecl = false;
                }

                // Check for class declaration if we're not inside another class, if the previous
                // class has already closed, or among a class's members (a nested type)
                if (currentClass == null || prevBraceDepth < classBraceDepth || methodEndDepth < 0)
                {
                    if (IsTypeDeclaration(trimmed, out var typeName))
                    {
                        var qualifiedName = string.IsNullOrEmpty(currentNamespace)
                            ? typeName
                            : currentNamespace + "." + typeName;

                        if (currentClass != null && prevBraceDepth >= classBraceDepth)
                        {
                            qualifiedName = currentFullClass + "." + typeName;
                            outerClasses.Push((currentClass, currentFullClass, classBraceDepth));
                        }

                        currentFullClass = qualifiedName;
                        // When a name repeats, as with partial classes, members parsed from later
                        // instances join the first instance in the result.
                        if (!result.TryGetValue(qualifiedName, out currentClass))
                            result[qualifiedName] = currentClass = new ParsedClass();
                        if (opens > 0)
                            classBraceDepth = prevBraceDepth + 1; // body on same line
                        else
                            pendingTypeDecl = true; // class body on next line
                    }
                }

                // Process members
                if (currentClass != null && prevBraceDepth >= classBraceDepth && classBraceDepth > 0 && !pendingTypeDecl)
                {
                    // Inside a block method body: accumulate full bodies
                    if (trimmed == "{" || trimmed == "}")
                    {
                        // A lone brace is only kept while a block method is open; otherwise it is
                        // ignored.
                        if (methodEndDepth >= 0)
                        {
                            methodBuffer.Add(line);
                            if (braceDepth <= methodEndDepth)
                            {
                                currentClass.Methods[currentMethodSig] = string.Join("\n", methodBuffer);
                                methodEndDepth = -1;
                                methodBuffer.Clear();
                            }
                        }
                    }
                    else if (methodEndDepth >= 0)
                    {
                        methodBuffer.Add(line);
                        if (braceDepth <= methodEndDepth)
                        {
                            currentClass.Methods[currentMethodSig] = string.Join("\n", methodBuffer);
                            methodEndDepth = -1;
                            methodBuffer.Clear();
                        }
                    }
                    else
                    {
                        if (IsMethodDeclaration(trimmed, out var methodSig))
                        {
                            currentMethodSig = methodSig;
                            methodBuffer.Clear();
                            methodBuffer.Add(line);

                            // A line counts as a one-line method when it contains an expression
                            // body or balanced braces, for example "void F() { }", or ends in a
                            // semicolon with no body, for example "abstract void F();".
                            if (trimmed.Contains("=>") || trimmed.EndsWith(";") || (opens > 0 && closes > 0 && opens == closes))
                            {
                                // Single-line method — store directly
                                currentClass.Methods[methodSig] = line;
                                methodBuffer.Clear();
                            }
                            else
                            {
                                // Block method — close when braces return to the depth before this line
                                methodEndDepth = prevBraceDepth;
                            }
                        }
                        else if (IsFieldDeclaration(trimmed, out var fieldSig))
                        {
                            currentClass.Fields.Add(fieldSig);
                        }
                        else if (IsPropertyDeclaration(trimmed, out var propSig))
                        {
                            currentClass.Properties.Add(propSig);
                        }
                    }
                }

                // Class ended if depth dropped below classBraceDepth; a nested type returns to its
                // outer class
                while (currentClass != null && braceDepth < classBraceDepth)
                {
                    currentClass = null;
                    classBraceDepth = -1;
                    if (outerClasses.Count > 0)
                        (currentClass, currentFullClass, classBraceDepth) = outerClasses.Pop();
                }
            }

            return result;
        }

        // -------------------- LINE-LEVEL CLASSIFIERS --------------------

        /// <summary>C# access modifiers that prefix any member declaration.</summary>
        private static readonly string[] AccessModifiers = { "public", "private", "protected", "internal", "static", "abstract", "sealed", "partial", "readonly", "new", "override", "virtual", "unsafe" };

        /// <summary>Keywords that start a type declaration.</summary>
        private static readonly string[] TypeKeywords = { "class", "struct", "interface", "enum" };

        /// <summary>Keywords that come before a parameter's type.</summary>
        private static readonly HashSet<string> ParameterModifiers = new HashSet<string> { "ref", "out", "in", "params", "this" };

        /// <summary>Keywords that look like types but shouldn't be treated as return types.</summary>
        private static readonly HashSet<string> ReservedWords = new HashSet<string>
        {
            "class", "struct", "interface", "enum", "namespace", "return", "using", "get", "set", "new"
        };

        /// <summary>
        /// Checks if a trimmed C# source line declares a class, struct, interface, or enum.
        /// Handles modifiers before the keyword: "public class", "public sealed class", "static abstract class", etc.
        /// Returns true if it's a type declaration and outputs the type name.
        /// </summary>
        private static bool IsTypeDeclaration(string line, out string name)
        {
            name = "";
            var withoutMods = line;
            // Strip modifiers that appear before type keywords
            foreach (var mod in AccessModifiers)
                withoutMods = Regex.Replace(withoutMods, @"\b" + mod + @"\b", "").Trim();

            foreach (var kw in TypeKeywords)
            {
                // The first keyword in TypeKeywords order wins, and the check is a search anywhere
                // in the line, so a member line that contains "class X" is also taken as a type.
                var match = Regex.Match(withoutMods, @"\b" + kw + @"\s+(\w+)");
                if (match.Success)
                {
                    name = match.Groups[1].Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a trimmed line declares a method.
        /// Uses a permissive pattern: any line with access modifiers, then any non-reserved,
        /// non-keyword identifier as return type (handles types with modifiers, nullables,
        /// custom types, generics, etc). Also handles constructors.
        /// </summary>
        private static bool IsMethodDeclaration(string line, out string signature)
        {
            signature = "";
            if (line.StartsWith("[") || line.StartsWith("//") || line.StartsWith("/*") ||
                line.Contains(" event ")) return false; // exclude event declarations

            // Try: any modifiers + any type + method name + param list
            var match = Regex.Match(line, @"(?:(?:public|private|protected|internal|static|virtual|override|abstract|sealed|async|new|extern|unsafe)\s+)*(\w[\w<>\[\],\s\?]*)\s+(\w+)\s*\(([^)]*)\)");
            if (match.Success)
            {
                var returnType = match.Groups[1].Value.Trim();
                // Reject if return type is a reserved keyword
                if (ReservedWords.Contains(returnType)) return false;
                signature = match.Groups[2].Value.Trim() + "(" + SimplifyParams(match.Groups[3].Value.Trim()) + ")";
                return true;
            }

            // Constructor fallback: only modifiers + Name(
            match = Regex.Match(line, @"(?:(?:public|private|protected|internal|static)\s+)+(\w+)\s*\(([^)]*)\)\s*(?::|{)");
            if (match.Success)
            {
                signature = match.Groups[1].Value.Trim() + "(" + SimplifyParams(match.Groups[2].Value.Trim()) + ")";
                return true;
            }

            return false;
        }

        /// <summary>Simplifies a parameter list to just types (strip variable/default names).</summary>
        private static string SimplifyParams(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters)) return "";
            // Keeps the type of each parameter, with any ref, out, in, params or this before it, so
            // "int a, ref string b" gives "int, ref string". Generic arguments that contain commas
            // get split apart.
            return string.Join(", ", parameters.Split(',')
                .Select(p => p.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(t => t.Length >= 1)
                .Select(t => t.Length > 1 && ParameterModifiers.Contains(t[0]) ? t[0] + " " + t[1] : t[0]));
        }

        /// <summary>
        /// Checks if a trimmed line declares a field (has initializer or semicolon, not a method).
        /// Uses a permissive pattern to handle modifiers and arbitrary types.
        /// </summary>
        private static bool IsFieldDeclaration(string line, out string signature)
        {
            signature = "";
            // Lines with '(' before any initializer are rejected, as those declare methods.
            if (line.Split('=')[0].Contains("(") || line.Contains("=>") || line.StartsWith("[") || line.StartsWith("//") ||
                line.Contains(" event ")) return false;

            // Any modifiers + type + name + initializer/semicolon
            var match = Regex.Match(line, @"(?:(?:public|private|protected|internal|static|readonly|const|volatile|new|unsafe)\s+)*(\w[\w<>\[\],\?\s]*)\s+(\w+)\s*[;=]");
            if (!match.Success) return false;

            var fieldType = match.Groups[1].Value.Trim();
            if (ReservedWords.Contains(fieldType)) return false;

            signature = fieldType + " " + match.Groups[2].Value.Trim();
            return true;
        }

        /// <summary>
        /// Checks if a trimmed line declares a property (has get/set accessors).
        /// Uses a permissive pattern to handle modifiers and arbitrary types.
        /// </summary>
        private static bool IsPropertyDeclaration(string line, out string signature)
        {
            signature = "";
            var match = Regex.Match(line, @"(?:(?:public|private|protected|internal|static|virtual|override|abstract|new|unsafe)\s+)*(\w[\w<>\[\],\?\s]*)\s+(\w+)\s*\{");
            // "get" or "set" anywhere on the same line is enough; a property whose accessors start
            // on the next line is missed.
            if (!match.Success || (!line.Contains("get") && !line.Contains("set"))) return false;

            var propType = match.Groups[1].Value.Trim();
            if (ReservedWords.Contains(propType)) return false;

            signature = propType + " " + match.Groups[2].Value.Trim();
            return true;
        }
    }
}
