using System;
using System.Collections.Generic;

namespace Loop.Core.Graph {
    /// <summary>
    /// Works out zone nesting, node ownership and zone errors for a directed graph whose zones are
    /// delimited by input/output node pairs.
    /// </summary>
    public static class ZoneAnalyzer {
        private const int WordBits = 64;
        private const int WordShift = 6;
        private const int WordMask = 63;

        /// <summary>
        /// Edges outside 0..nodeCount-1 throw. Bad zone pairs and cycles are reported as errors in
        /// the result instead.
        /// </summary>
        public static ZoneAnalysis Analyze(
            int nodeCount,
            IReadOnlyList<Edge> edges,
            IReadOnlyList<ZonePair> zonePairs) {
            if (nodeCount < 0) throw new ArgumentOutOfRangeException(nameof(nodeCount));
            if (edges == null) throw new ArgumentNullException(nameof(edges));
            if (zonePairs == null) throw new ArgumentNullException(nameof(zonePairs));

            int zoneCount = zonePairs.Count;
            ZoneAnalysis result = new ZoneAnalysis(nodeCount, zoneCount);
            for (int zone = 0; zone < zoneCount; zone++) {
                result.Zones[zone] = new ZoneInfo(zone, zonePairs[zone]);
            }

            int[] inputZone = Fill(nodeCount, -1);
            int[] outputZone = Fill(nodeCount, -1);
            for (int zone = 0; zone < zoneCount; zone++) {
                ZonePair pair = zonePairs[zone];
                if (!InBounds(pair.Input, nodeCount) || !InBounds(pair.Output, nodeCount) || pair.Input == pair.Output) {
                    result.Zones[zone].Errors.Add(new ZoneError("Zone boundary が不正です", -1));
                    continue;
                }

                // The earlier zone keeps a shared boundary node. The later zone gets the error and
                // is skipped by every later step.
                if (inputZone[pair.Input] >= 0 || outputZone[pair.Input] >= 0 || inputZone[pair.Output] >= 0 || outputZone[pair.Output] >= 0) {
                    result.Zones[zone].Errors.Add(new ZoneError("Zone boundary をほかの Zone と共有しています", pair.Input));
                    continue;
                }

                inputZone[pair.Input] = zone;
                outputZone[pair.Output] = zone;
            }

            List<int>[] predecessors = new List<int>[nodeCount];
            List<int>[] successors = new List<int>[nodeCount];
            int[] inDegree = new int[nodeCount];
            for (int node = 0; node < nodeCount; node++) {
                predecessors[node] = new List<int>();
                successors[node] = new List<int>();
            }

            foreach (Edge edge in edges) {
                if (!InBounds(edge.From, nodeCount) || !InBounds(edge.To, nodeCount)) {
                    throw new ArgumentException("Edge " + edge + " は 0.." + (nodeCount - 1) + " の範囲から外れています", nameof(edges));
                }

                // Self-loops are dropped, so they neither add to in-degree nor count as a cycle.
                if (edge.From == edge.To) continue;
                predecessors[edge.To].Add(edge.From);
                successors[edge.From].Add(edge.To);
                inDegree[edge.To]++;
            }

            List<int> order = new List<int>(nodeCount);
            // The sorted set makes the order deterministic: among ready nodes, the smallest index
            // always goes first.
            SortedSet<int> ready = new SortedSet<int>();
            for (int node = 0; node < nodeCount; node++) {
                if (inDegree[node] == 0) ready.Add(node);
            }

            while (ready.Count > 0) {
                int node = ready.Min;
                ready.Remove(node);
                order.Add(node);
                foreach (int successor in successors[node]) {
                    if (--inDegree[successor] == 0) ready.Add(successor);
                }
            }

            result.TopologicalOrder = order.ToArray();
            // Nodes on or after a cycle never reach in-degree zero, so a short order means a
            // cycle, and the analysis stops here.
            if (order.Count != nodeCount) {
                result.HasCycle = true;
                result.GlobalErrors.Add(new ZoneError("有向グラフに非 Zone cycle が含まれています", -1));
                foreach (ZoneInfo zone in result.Zones) {
                    zone.Errors.Add(new ZoneError("cycle を含むため Zone tree を推定できません", -1));
                }
                return result;
            }

            if (zoneCount == 0) return result;

            // One bit per zone, rounded up to whole words: 64 zones give 1 word per node, 65 zones
            // give 2.
            int words = (zoneCount + WordBits - 1) >> WordShift;
            ulong[] predecessorInput = new ulong[nodeCount * words];
            ulong[] successorOutput = new ulong[nodeCount * words];

            // Topological order guarantees each predecessor's bits are final before they are
            // merged. predecessorInput marks zones open at the node; successorOutput marks zones
            // whose output is at or upstream of it.
            foreach (int node in order) {
                int nodeOffset = node * words;
                foreach (int predecessor in predecessors[node]) {
                    int predecessorOffset = predecessor * words;
                    for (int word = 0; word < words; word++) {
                        predecessorInput[nodeOffset + word] |= predecessorInput[predecessorOffset + word];
                        successorOutput[nodeOffset + word] |= successorOutput[predecessorOffset + word];
                    }
                }

                int ownInputZone = inputZone[node];
                if (ownInputZone >= 0) SetBit(predecessorInput, nodeOffset, ownInputZone);

                int ownOutputZone = outputZone[node];
                // The output node takes its input node's bits so the zone acts as one unit toward
                // enclosing zones, then closes its own zone.
                if (ownOutputZone >= 0) {
                    int inputOffset = zonePairs[ownOutputZone].Input * words;
                    for (int word = 0; word < words; word++) {
                        predecessorInput[nodeOffset + word] |= predecessorInput[inputOffset + word];
                        successorOutput[nodeOffset + word] |= successorOutput[inputOffset + word];
                    }
                    ClearBit(predecessorInput, nodeOffset, ownOutputZone);
                    SetBit(successorOutput, nodeOffset, ownOutputZone);
                }

                // A zone both open and closed at this node means one path went through its output
                // while another bypassed it.
                for (int word = 0; word < words; word++) {
                    ulong invalid = predecessorInput[nodeOffset + word] & successorOutput[nodeOffset + word];
                    while (invalid != 0UL) {
                        int bit = LowestBit(invalid);
                        // Clears the lowest set bit, e.g. 0b1100 becomes 0b1000.
                        invalid &= invalid - 1UL;
                        int zone = (word << WordShift) + bit;
                        bool hasConnectedCandidate = false;
                        // Report only where the conflict first arises; if a predecessor already
                        // carried it, the error was reported there.
                        foreach (int predecessor in predecessors[node]) {
                            int predecessorOffset = predecessor * words + word;
                            if ((predecessorInput[predecessorOffset] & successorOutput[predecessorOffset] & (1UL << bit)) != 0UL) {
                                hasConnectedCandidate = true;
                                break;
                            }
                        }
                        if (!hasConnectedCandidate) result.Zones[zone].Errors.Add(new ZoneError("Zone の入力から出力へ至る経路が交差しています", node));
                    }
                }
            }

            for (int zone = 0; zone < zoneCount; zone++) {
                ZoneInfo info = result.Zones[zone];
                // Skips zones whose boundary was rejected when boundaries were recorded.
                if (!InBounds(info.InputNode, nodeCount) || inputZone[info.InputNode] != zone) continue;

                List<int> candidates = CollectBits(predecessorInput, info.InputNode * words, words, zone);
                if (candidates.Count == 0) continue;
                // The parent is the innermost zone open at the input. With no unique innermost
                // zone, the nesting is ambiguous.
                int parent = MinimalContainingZone(candidates, predecessorInput, words, zonePairs);
                if (parent < 0) {
                    info.Errors.Add(new ZoneError("Zone の入力端子を包含する最小 parent Zone に一意に定まりません", info.InputNode));
                    continue;
                }
                info.Parent = parent;
            }

            for (int zone = 0; zone < zoneCount; zone++) {
                ZoneInfo info = result.Zones[zone];
                if (info.Parent >= 0) result.Zones[info.Parent].Children.Add(zone);

                int depth = 0;
                int parent = info.Parent;
                // Depth counts ancestors, 0 for a root zone. The bound ends the walk after
                // zoneCount + 1 steps if parent links ever form a loop.
                while (parent >= 0 && depth <= zoneCount) {
                    depth++;
                    parent = result.Zones[parent].Parent;
                }
                info.Depth = depth;
            }

            // Boundary nodes belong to the zone they open or close. Other nodes go to the
            // innermost zone open at them; nodes with no open zone are left unassigned.
            foreach (int node in order) {
                if (inputZone[node] >= 0) {
                    result.NodeZone[node] = inputZone[node];
                    continue;
                }
                if (outputZone[node] >= 0) {
                    result.NodeZone[node] = outputZone[node];
                    continue;
                }

                List<int> candidates = CollectBits(predecessorInput, node * words, words, -1);
                if (candidates.Count == 0) continue;
                int resolved = MinimalContainingZone(candidates, predecessorInput, words, zonePairs);
                if (resolved < 0) {
                    foreach (int zone in candidates) {
                        result.Zones[zone].Errors.Add(new ZoneError("通常 node の所属 Zone が一意に定まりません", node));
                    }
                    continue;
                }
                result.NodeZone[node] = resolved;
            }

            bool[] isMember = new bool[nodeCount];
            foreach (ZoneInfo info in result.Zones) {
                if (!InBounds(info.InputNode, nodeCount) || inputZone[info.InputNode] != info.Index) continue;

                Array.Clear(isMember, 0, nodeCount);
                int word = info.Index >> WordShift;
                ulong mask = 1UL << (info.Index & WordMask);
                foreach (int node in order) {
                    // Members are the input node and every node the zone is open at. The output
                    // clears its own bit, so it is never a member.
                    if ((predecessorInput[node * words + word] & mask) == 0UL) continue;
                    info.Members.Add(node);
                    isMember[node] = true;
                    if (result.NodeZone[node] == info.Index && node != info.InputNode && node != info.OutputNode) {
                        info.DirectMembers.Add(node);
                    }
                }

                bool[] reachesOutput = new bool[nodeCount];
                Stack<int> stack = new Stack<int>();
                // Walk backwards from the output through members only, marking the members that
                // feed it.
                stack.Push(info.OutputNode);
                while (stack.Count > 0) {
                    int node = stack.Pop();
                    foreach (int predecessor in predecessors[node]) {
                        if (!isMember[predecessor] || reachesOutput[predecessor]) continue;
                        reachesOutput[predecessor] = true;
                        stack.Push(predecessor);
                    }
                }

                foreach (int member in info.Members) {
                    if (member != info.InputNode && !reachesOutput[member]) info.Dangling.Add(member);
                }

                HashSet<int> sources = new HashSet<int>();
                foreach (int member in info.Members) {
                    foreach (int predecessor in predecessors[member]) {
                        // Outside nodes that feed a member, each listed once in first-seen order.
                        // The zone's own output is not counted as a source.
                        if (isMember[predecessor] || predecessor == info.OutputNode || !sources.Add(predecessor)) continue;
                        info.BorderSources.Add(predecessor);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first candidate whose input node sees every other candidate open, or -1 if
        /// none does.
        /// </summary>
        private static int MinimalContainingZone(List<int> candidates, ulong[] inputs, int words, IReadOnlyList<ZonePair> pairs) {
            foreach (int child in candidates) {
                int offset = pairs[child].Input * words;
                bool contained = true;
                foreach (int other in candidates) {
                    if (other == child) continue;
                    if ((inputs[offset + (other >> WordShift)] & (1UL << (other & WordMask))) == 0UL) {
                        contained = false;
                        break;
                    }
                }
                if (contained) return child;
            }
            return -1;
        }

        /// <summary>
        /// Lists set bit indices in ascending order, leaving out exclude. Pass -1 to keep them all.
        /// </summary>
        private static List<int> CollectBits(ulong[] bits, int offset, int length, int exclude) {
            List<int> result = new List<int>();
            for (int word = 0; word < length; word++) {
                ulong value = bits[offset + word];
                while (value != 0UL) {
                    int bit = LowestBit(value);
                    value &= value - 1UL;
                    int index = (word << WordShift) + bit;
                    if (index != exclude) result.Add(index);
                }
            }
            return result;
        }

        private static void SetBit(ulong[] bits, int offset, int index) {
            bits[offset + (index >> WordShift)] |= 1UL << (index & WordMask);
        }

        private static void ClearBit(ulong[] bits, int offset, int index) {
            bits[offset + (index >> WordShift)] &= ~(1UL << (index & WordMask));
        }

        private static bool InBounds(int index, int count) => index >= 0 && index < count;

        private static int[] Fill(int count, int value) {
            int[] values = new int[count];
            for (int i = 0; i < count; i++) values[i] = value;
            return values;
        }

        /// <summary>
        /// Value must be nonzero or the loop never ends; callers only pass nonzero words. E.g.
        /// 0b1000 gives 3.
        /// </summary>
        private static int LowestBit(ulong value) {
            int bit = 0;
            while ((value & 1UL) == 0UL) {
                value >>= 1;
                bit++;
            }
            return bit;
        }
    }
}
