using System.Collections.Generic;

namespace Ivy
{
    /// <summary>
    /// Min-queue of MNodes ordered by MNode.Key, kept as a binary heap. It holds its own copy of
    /// the node list, so the caller's list is never changed.
    /// </summary>
    public class PriorityQueue
    {
        private List<MNode> heap;

        public PriorityQueue(List<MNode> nodes)
        {
            heap = new List<MNode>(nodes);
            heapSort();
        }

        public int size()
        {
            return heap.Count;
        }

        /// <summary>
        /// Removes and returns the node with the smallest Key.
        /// </summary>
        public MNode extractMin()
        {
            MNode min = heap[0];
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            siftDown(0);
            return min;
        }

        /// <summary>
        /// Position of the node in the queue, or -1 when it is not (or no longer) in it.
        /// </summary>
        public int heapSearch(MNode node)
        {
            return heap.IndexOf(node);
        }

        /// <summary>
        /// Restores the heap order after Keys of queued nodes have been changed in place.
        /// </summary>
        public void heapSort()
        {
            for (int i = heap.Count / 2 - 1; i >= 0; i--)
            {
                siftDown(i);
            }
        }

        private void siftDown(int i)
        {
            while (true)
            {
                int smallest = i;
                int left = 2 * i + 1;
                int right = left + 1;
                if (left < heap.Count && heap[left].Key < heap[smallest].Key) smallest = left;
                if (right < heap.Count && heap[right].Key < heap[smallest].Key) smallest = right;
                if (smallest == i) return;
                MNode temp = heap[i];
                heap[i] = heap[smallest];
                heap[smallest] = temp;
                i = smallest;
            }
        }
    }
}
