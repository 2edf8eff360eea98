/*
 * Checks SourceDiffer.Diff on the BetterChests sources and on small inline sources, comparing each
 * change as "Kind Type ClassName MemberName" sorted, so the order of Changes does not matter.
 * Fields and properties are named with their type, methods with parameter types only, and an added
 * or removed class by its full name with an empty member.
 */
namespace WhatGotChanged.Tests
{
    using Source;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class SourceDifferTests
    {
        private static string[] Changes(string oldSource, string newSource)
        {
            return SourceDiffer.Diff(oldSource, newSource).Changes
                .Select(c => c.Kind + " " + c.Type + " " + c.ClassName + " " + c.MemberName).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void FindsAddedRemovedAndModifiedMembersAndClasses()
        {
            var oldSource = File.ReadAllText(TestGame.Data("DemoTeam/BetterChests/1.9.0.cs"));
            var newSource = File.ReadAllText(TestGame.Data("DemoTeam/BetterChests/1.10.0.cs"));

            Assert.Equal(new[]
            {
                "Added Field ChestPlugin int Columns",
                "Added Method ChestPlugin Sort(string)",
                "Added Property ChestPlugin bool Enabled",
                "Added Type BetterChests.ChestLabel ",
                "Modified Method ChestPlugin Resize(int)",
                "Removed Method ChestPlugin OldSort()",
            }, Changes(oldSource, newSource));
            // Swapping the sources mirrors the list: every Added becomes Removed and back, while
            // Resize stays Modified.
            Assert.Equal(new[]
            {
                "Added Method ChestPlugin OldSort()",
                "Modified Method ChestPlugin Resize(int)",
                "Removed Field ChestPlugin int Columns",
                "Removed Method ChestPlugin Sort(string)",
                "Removed Property ChestPlugin bool Enabled",
                "Removed Type BetterChests.ChestLabel ",
            }, Changes(newSource, oldSource));
        }

        [Fact]
        public void ReadsOneLineMethodsAndBracesOnTheDeclarationLine()
        {
            // F changes only its expression body, 1 to 2; H opens and closes its braces on the
            // declaration line; unchanged G is not reported.
            var changes = Changes(
                "namespace N {\n  public class A {\n    public int F() => 1;\n    public void G() {\n      F();\n    }\n  }\n}",
                "namespace N {\n  public class A {\n    public int F() => 2;\n    public void G() {\n      F();\n    }\n    void H() { }\n  }\n}");

            Assert.Equal(new[] { "Added Method A H()", "Modified Method A F()" }, changes);
        }

        [Fact]
        public void ReadsBodilessMethodsConstructedFieldsAndNestedTypes()
        {
            // Abstract, bodiless G is removed; the field initialised with new Helper() counts as a
            // field, and its rename shows as removed plus added; K is reported under the nested
            // class Inner, not A; H gains a body statement.
            var changes = Changes(
                "namespace N {\n  public abstract class A {\n    public abstract void F();\n    public abstract void G();\n    private Helper helper = new Helper();\n    public class Inner {\n      public void F() { }\n    }\n    public void H() { }\n  }\n}",
                "namespace N {\n  public abstract class A {\n    public abstract void F();\n    private Helper other = new Helper();\n    public class Inner {\n      public void F() { }\n      public void K() { }\n    }\n    public void H() { F(); }\n  }\n}");

            Assert.Equal(new[]
            {
                "Added Field A Helper other", "Added Method Inner K()", "Modified Method A H()",
                "Removed Field A Helper helper", "Removed Method A G()",
            }, changes);
        }
    }
}
