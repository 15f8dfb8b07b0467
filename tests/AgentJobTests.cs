using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class AgentJobTests
    {
        // One branch per character: T = consume, F = explore.
        static GH_Structure<GH_Boolean> Pattern(string steps)
        {
            var tree = new GH_Structure<GH_Boolean>();
            for (int i = 0; i < steps.Length; i++) { tree.Append(new GH_Boolean(steps[i] == 'T'), new GH_Path(i)); }
            return tree;
        }

        static List<MGraph> Run(GH_Component c, params object[] inputs) => Kit.Out<MGraph>(Kit.Run(c, inputs), 0);

        static List<List<int>> Faces(List<List<MGraph>> steps) => steps.Select(s => s.SelectMany(x => x.nodes.Select(n => n.meshid)).ToList()).ToList();

        [Fact]
        public void AgentsControlRandom_GrowsTwoDisjointTreesOverTheGrid()
        {
            var c = new AgentsControlRand();
            var last = Run(c, Kit.Weighted(6, 11), new[] { 0, 35 }, null, null, new[] { 0.3, 0.7 });
            Assert.Equal(new[] { 0, 35 }, last.Select(x => x.root.meshid));
            Assert.All(last, x => Assert.True(x.IsTree()));
            Assert.Equal(Enumerable.Range(0, 36), last.SelectMany(x => x.nodes.Select(n => n.meshid)).OrderBy(x => x));
            int count = int.Parse(c.Message.Split('=')[1]);
            Assert.InRange(count, 6, 35);
            var first = Run(c, Kit.Weighted(6, 11), new[] { 0, 35 }, null, null, new[] { 0.3, 0.7 }, 0);
            Assert.InRange(first.Sum(x => x.nodes.Count), 3, 6);
        }

        [Theory]
        [InlineData("T", "=6", 5, 13)]
        [InlineData("F", "=35", 2, 3)]
        [InlineData("TF", "", 5, 6)]
        public void AgentsProgrammed_ConsumeGrowsRingsExploreSingleFaces(string pattern, string count, int first, int second)
        {
            var c = new AgentProgrammed();
            var g = Kit.Weighted(6, 11);
            Assert.Equal(first, Run(c, g, new[] { 14 }, null, null, Pattern(pattern), 0).Single().nodes.Count);
            Assert.EndsWith(count, c.Message);
            Assert.Equal(second, Run(c, g, new[] { 14 }, null, null, Pattern(pattern), 1).Single().nodes.Count);
        }

        [Fact]
        public void LiveAll_BehaviourIsTheConsumeChanceFromAFixedSeed()
        {
            var g = Kit.Weighted(6, 11);
            var full = new List<Interval> { new Interval(0, 1) };
            Func<double, List<List<MGraph>>> live = b => MAgent.LiveAll(new MGraph(g, true), new List<int> { 14 }, full, full, new List<double> { b });
            Assert.Equal(new[] { 5, 13 }, live(1).Take(2).Select(s => s[0].nodes.Count));
            Assert.Equal(new[] { 2, 3 }, live(0).Take(2).Select(s => s[0].nodes.Count));
            var mixed = live(0.5);
            Assert.Equal(Faces(mixed), Faces(live(0.5)));
            var sizes = mixed.Select(s => s[0].nodes.Count).ToList();
            Assert.Contains(sizes.Zip(sizes.Skip(1), (a, b) => b - a), d => d > 1);
            Assert.InRange(mixed.Count, 7, 34);
            // Every snapshot is its own tree: no node object is shared with the next one.
            Assert.All(mixed, s => Assert.True(s[0].IsTree()));
            Assert.DoesNotContain(mixed[0][0].nodes, n => mixed[1][0].nodes.Any(m => ReferenceEquals(n, m)));
        }

        [Fact]
        public void LiveAll_AgentsCrossOnlyEdgesInTheirIntervals()
        {
            var g = Kit.Weighted(6, 11);
            var low = new List<Interval> { new Interval(0, 0.5) };
            var none = new List<Interval> { new Interval(2, 3) };
            var roots = new List<int> { 14 };
            var rootEdges = g.nodeDict[14].edges.Where(e => e.weight <= 0.5).ToList();
            Assert.NotEmpty(rootEdges);
            // An explorer first takes the lightest root edge inside its interval.
            var steps = MAgent.LiveAll(new MGraph(g, true), roots, none, low, new List<double> { 0 });
            Assert.Equal(rootEdges.Min(e => e.weight), steps[0][0].edges.Single().weight);
            Assert.All(steps.Last()[0].edges, e => Assert.InRange(e.weight, 0, 0.5));
            // A consumer takes every neighbour across its interval at once.
            steps = MAgent.LiveAll(new MGraph(g, true), roots, low, none, new List<double> { 1 });
            Assert.Equal(rootEdges.Count + 1, steps[0][0].nodes.Count);
            Assert.All(steps.Last()[0].edges, e => Assert.InRange(e.weight, 0, 0.5));
            // No edge in any interval: one iteration holding only the root.
            steps = MAgent.LiveAll(new MGraph(g, true), roots, none, none, new List<double> { 0.5 });
            Assert.Single(Assert.Single(steps)[0].nodes);
        }

        // Given graph B after graph A, with its other inputs unchanged, a component reruns the
        // agents, as a fresh component on B does.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Agents_ANewGraphRerunsTheAgents(bool programmed)
        {
            Func<GH_Component> make = () => programmed ? (GH_Component)new AgentProgrammed() : new AgentsControlRand();
            object behaviour = programmed ? (object)Pattern("T") : new[] { 1.0 };
            var a = Kit.Graph(Kit.Grid(5, 4));
            a = Kit.Out<MGraph>(Kit.Run(new Custom_Edge_Weight_Component(), a, Enumerable.Range(0, a.edges.Count).Select(i => (double)(i * 7 % 11)).ToList()), 0).Single();
            var b = new MGraph(a, true);
            b.edges.ForEach(e => e.weight = 0.1);
            var c = make();
            Assert.Equal(9, Run(c, a, new[] { 0 }, new[] { new Interval(0, 0.3) }, null, behaviour).Sum(x => x.nodes.Count));
            Assert.Equal(20, Run(make(), b, new[] { 0 }, new[] { new Interval(0, 0.3) }, null, behaviour).Sum(x => x.nodes.Count));
            Assert.Equal(20, Run(c, b).Sum(x => x.nodes.Count));
        }

        [Theory]
        [InlineData(false, 1, "duplicates")]
        [InlineData(false, 2, "consume intervals")]
        [InlineData(false, 3, "explore intervals")]
        [InlineData(false, 4, "number of behaviors needs")]
        [InlineData(true, 1, "duplicates")]
        [InlineData(true, 4, "behaviors per step")]
        public void Agents_ShortListsAreErrorsDuplicateRootsAWarning(bool programmed, int input, string message)
        {
            var inputs = new object[] { Kit.Weighted(6, 11), new[] { 0, 35 }, null, null, null };
            inputs[input] = input == 1 ? new[] { 0, 0 } : input == 4 ? (programmed ? Pattern("T") : (object)new[] { 0.5 }) : new[] { new Interval(0, 1) };
            var c = programmed ? (GH_Component)new AgentProgrammed() : new AgentsControlRand();
            var level = input == 1 ? GH_RuntimeMessageLevel.Warning : GH_RuntimeMessageLevel.Error;
            Assert.Contains(Kit.Msgs(Kit.Run(c, inputs), level), m => m.Contains(message));
        }
    }
}
