/*
 * Tests the two agent components, AgentsControlRand and AgentProgrammed, by running them on a
 * weighted grid graph and checking the trees of faces they grow from given root faces. Inputs
 * always go in the same order: graph, roots, consume intervals, explore intervals, behaviour, and
 * an optional iteration index. Output 0 is read back as MGraphs. The component's Message ends in
 * "=N", and the tests parse N as the number of iterations the run took. A single component
 * instance is run more than once in some tests, so what it keeps from an earlier run is part of
 * what gets checked.
 */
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
            // Path i holds step i, so the string's order is the order of steps; any character
            // other than 'T' counts as explore.
            for (int i = 0; i < steps.Length; i++) { tree.Append(new GH_Boolean(steps[i] == 'T'), new GH_Path(i)); }
            return tree;
        }

        /// <summary>
        /// Every test reads only output 0, as the list of grown graphs that the assertions treat as
        /// one per root.
        /// </summary>
        static List<MGraph> Run(GH_Component c, params object[] inputs) => Kit.Out<MGraph>(Kit.Run(c, inputs), 0);

        /// <summary>
        /// Lists node mesh ids in node order, so two graphs give the same string only if they hold
        /// the same faces in the same order.
        /// </summary>
        static string Faces(MGraph g) => string.Join(",", g.nodes.Select(n => n.meshid));

        [Fact]
        public void AgentsControlRandom_GrowsTwoDisjointTreesOverTheGrid()
        {
            var c = new AgentsControlRand();
            // One behaviour per root, 0.3 for root 0 and 0.7 for root 35; with no index the result
            // must cover faces 0 to 35 exactly once across both trees.
            var last = Run(c, Kit.Weighted(6, 11), new[] { 0, 35 }, null, null, new[] { 0.3, 0.7 });
            Assert.Equal(new[] { 0, 35 }, last.Select(x => x.root.meshid));
            Assert.All(last, x => Assert.True(x.IsTree()));
            Assert.Equal(Enumerable.Range(0, 36), last.SelectMany(x => x.nodes.Select(n => n.meshid)).OrderBy(x => x));
            // N is the number of iterations; here it must be between 6 and 35.
            int count = int.Parse(c.Message.Split('=')[1]);
            Assert.InRange(count, 6, 35);
            // Index 0 asks for the first iteration, where both trees together hold 3 to 6 faces.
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
            // Root 14 at index 0 and then index 1: "T" gives 5 then 13 faces, "F" gives 2 then 3,
            // and "TF" consumes then explores, giving 5 then 6.
            Assert.Equal(first, Run(c, g, new[] { 14 }, null, null, Pattern(pattern), 0).Single().nodes.Count);
            // A pure consumer finishes the grid in 6 steps and a pure explorer in 35; for "TF" the
            // expected suffix is empty, which EndsWith always accepts.
            Assert.EndsWith(count, c.Message);
            Assert.Equal(second, Run(c, g, new[] { 14 }, null, null, Pattern(pattern), 1).Single().nodes.Count);
        }

        // Behaviour is the chance to consume, drawn from a fixed seed: 1 grows rings, 0 one face a
        // step, 0.5 both, the same on every run; each step is a tree of its own nodes.
        [Fact]
        public void AgentsControlRandom_BehaviourIsTheConsumeChanceFromAFixedSeed()
        {
            var g = Kit.Weighted(6, 11);
            Func<GH_Component, double, int, MGraph> step = (c, b, i) => Run(c, g, new[] { 14 }, null, null, new[] { b }, i).Single();
            Assert.Equal(new[] { 5, 13 }, new[] { 0, 1 }.Select(i => step(new AgentsControlRand(), 1, i).nodes.Count));
            Assert.Equal(new[] { 2, 3 }, new[] { 0, 1 }.Select(i => step(new AgentsControlRand(), 0, i).nodes.Count));
            var mixed = new AgentsControlRand();
            // Index -1 is run here only so that the step count can be read from Message.
            step(mixed, 0.5, -1);
            int count = int.Parse(mixed.Message.Split('=')[1]);
            Assert.InRange(count, 7, 34);
            var steps = Enumerable.Range(0, count).Select(i => step(mixed, 0.5, i)).ToList();
            // A fresh component given the same inputs repeats every step's faces in the same
            // order, which is what shows the seed is fixed.
            Assert.Equal(steps.Select(Faces), Enumerable.Range(0, count).Select(i => Faces(step(new AgentsControlRand(), 0.5, i))));
            var sizes = steps.Select(x => x.nodes.Count).ToList();
            // Some step grows by more than one face, which shows that 0.5 produced consume steps
            // as well as explore steps.
            Assert.Contains(sizes.Zip(sizes.Skip(1), (a, b) => b - a), d => d > 1);
            Assert.All(steps, x => Assert.True(x.IsTree()));
            // No node object is shared between steps 0 and 1, so each step's graph owns its nodes.
            Assert.DoesNotContain(steps[0].nodes, n => steps[1].nodes.Any(m => ReferenceEquals(n, m)));
        }

        // An explorer takes the lightest root edge inside its interval, a consumer every one at
        // once; with no edge in any interval the one iteration holds only the root.
        [Fact]
        public void AgentsControlRandom_AgentsCrossOnlyEdgesInTheirIntervals()
        {
            var g = Kit.Weighted(6, 11);
            var low = new[] { new Interval(0, 0.5) };
            var none = new[] { new Interval(2, 3) };
            // The edges at root 14 whose weights fall inside the low interval [0, 0.5].
            var rootEdges = g.nodeDict[14].edges.Where(e => e.weight <= 0.5).ToList();
            Assert.NotEmpty(rootEdges);
            Func<Interval[], Interval[], double, int, MGraph> step = (consume, explore, b, i) =>
                Run(new AgentsControlRand(), g, new[] { 14 }, consume, explore, new[] { b }, i).Single();
            // An explorer (behaviour 0) with only the low explore interval crosses exactly one
            // edge at step 0, and it is the lightest of those edges.
            Assert.Equal(rootEdges.Min(e => e.weight), step(none, low, 0, 0).edges.Single().weight);
            Assert.All(step(none, low, 0, -1).edges, e => Assert.InRange(e.weight, 0, 0.5));
            // A consumer (behaviour 1) takes every such edge at once, so the graph holds the root
            // plus one face per edge.
            Assert.Equal(rootEdges.Count + 1, step(low, none, 1, 0).nodes.Count);
            Assert.All(step(low, none, 1, -1).edges, e => Assert.InRange(e.weight, 0, 0.5));
            var c = new AgentsControlRand();
            // No edge weight of this graph lies in [2, 3], so the run ends after one iteration
            // holding just the root.
            Assert.Single(Run(c, g, new[] { 14 }, none, none, new[] { 0.5 }).Single().nodes);
            Assert.EndsWith("=1", c.Message);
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
            // Edge i gets weight i*7 mod 11 (edge 3 gets 21 mod 11 = 10), so weights are whole
            // numbers from 0 to 10, and only weight 0 lies inside [0, 0.3].
            a = Kit.Out<MGraph>(Kit.Run(new Custom_Edge_Weight_Component(), a, Enumerable.Range(0, a.edges.Count).Select(i => (double)(i * 7 % 11)).ToList()), 0).Single();
            // B is built from A, and every edge weight is then set to 0.1, inside the interval, so
            // the agents can reach all 20 faces.
            var b = new MGraph(a, true);
            b.edges.ForEach(e => e.weight = 0.1);
            var c = make();
            Assert.Equal(9, Run(c, a, new[] { 0 }, new[] { new Interval(0, 0.3) }, null, behaviour).Sum(x => x.nodes.Count));
            Assert.Equal(20, Run(make(), b, new[] { 0 }, new[] { new Interval(0, 0.3) }, null, behaviour).Sum(x => x.nodes.Count));
            // The same instance, given only B, must match the fresh component's 20 faces.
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
            // Starts from valid inputs, then replaces the one at the given index.
            var inputs = new object[] { Kit.Weighted(6, 11), new[] { 0, 35 }, null, null, null };
            // Two roots need two behaviours and two intervals of each kind, so one of each is too
            // short; roots 0, 0 repeat a face.
            inputs[input] = input == 1 ? new[] { 0, 0 } : input == 4 ? (programmed ? Pattern("T") : (object)new[] { 0.5 }) : new[] { new Interval(0, 1) };
            var c = programmed ? (GH_Component)new AgentProgrammed() : new AgentsControlRand();
            // Duplicate roots give a warning; short lists give errors.
            var level = input == 1 ? GH_RuntimeMessageLevel.Warning : GH_RuntimeMessageLevel.Error;
            Assert.Contains(Kit.Msgs(Kit.Run(c, inputs), level), m => m.Contains(message));
        }
    }
}
