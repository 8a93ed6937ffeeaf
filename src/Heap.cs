/*
 * A fixed-capacity binary min-heap of TileNode ordered by PathDistance, used as the open list of
 * the path search. Insert writes at the end and sifts up, Pop moves the last element to the root
 * and sifts down, and HeapIncreaseDecreaseKey changes a queued node's distance in place and
 * re-sifts it. Pop and First expect a non-empty heap.
 */
using UnityEngine;

class Heap {
    TileNode[] heapArray;
    int maxSize;
    int heapSize;

    /// <summary>
    /// Capacity never grows; PathFinderProcess sizes it rows * cols so every tile can be queued
    /// once.
    /// </summary>
    public Heap(int mx) {
        maxSize = mx;
        heapSize = 0;
        heapArray = new TileNode[maxSize];
    }

    public void Clear() {
        // Clearing the whole array, not just the used slots, also drops references Pop left beyond
        // heapSize.
        if (heapSize > 0) {
            heapSize = 0;
            System.Array.Clear(heapArray, 0, heapArray.Length);
        }
    }

    public bool IsEmpty() {
        return heapSize == 0;
    }

    public bool Insert(TileNode node) {
        if (heapSize == maxSize)
            return false;

        heapArray[heapSize] = node;
        HeapifyUp(heapSize++);
        return true;
    }

    /// <summary>
    /// Moves a hole upward instead of swapping: parents with a larger key shift down and the node
    /// is written once. From index 5 the parents are 2, then 0; an equal key stops the climb.
    /// </summary>
    public void HeapifyUp(int index) {
        int parent = (index - 1) / 2;
        TileNode bottom = heapArray[index];

        while (index > 0 && heapArray[parent].PathDistance > bottom.PathDistance) {
            heapArray[index] = heapArray[parent];
            index = parent;
            parent = (parent - 1) / 2;
        }
        heapArray[index] = bottom;
    }

    public TileNode Pop() {
        TileNode root = heapArray[0];
        heapArray[0] = heapArray[--heapSize];
        HeapifyDown(0);

        return root;
    }

    public TileNode First() {
        return heapArray[0];
    }

    public TileNode ElementAt(int index) {
        return heapArray[index];
    }

    public TileNode[] ElementArray {
        get {
            return heapArray;
        }
    }

    public int Count {
        get {
            return heapSize;
        }
    }

    /// <summary>
    /// Only indices below heapSize / 2 have children; with 7 nodes the loop runs for 0, 1 and 2.
    /// The right child wins only if it exists and has a strictly smaller key.
    /// </summary>
    public void HeapifyDown(int index) {
        int largerChild;
        TileNode top = heapArray[index];

        while (index < heapSize / 2) {
            int leftChild = 2 * index + 1;
            int rightChild = leftChild + 1;

            if (rightChild < heapSize && heapArray[leftChild].PathDistance > heapArray[rightChild].PathDistance)
                largerChild = rightChild;
            else
                largerChild = leftChild;

            if (top.PathDistance <= heapArray[largerChild].PathDistance)
                break;

            heapArray[index] = heapArray[largerChild];
            index = largerChild;
        }

        heapArray[index] = top;
    }

    public bool HeapIncreaseDecreaseKey(TileNode node, float newValue) {
        // IndexOf scans the whole array by reference; the heapSize bound rejects matches in stale
        // slots past the end.
        int index = System.Array.IndexOf(heapArray, node);
        if (index < 0 || index >= heapSize)
            return false;

        float oldValue = heapArray[index].PathDistance;
        heapArray[index].SetPathDistance(newValue);

        // A smaller key can only move toward the root, a larger or equal one toward the leaves.
        if (oldValue > newValue)
            HeapifyUp(index);
        else
            HeapifyDown(index);

        return true;
    }

    public string DisplayHeap() {
        string s = string.Empty;
        s = "Heap Array: ";
        for (int m = 0; m < heapSize; m++) {
            if (heapArray[m] != null) {
                s = s + "\n" + heapArray[m].PathDistance + " ";
            } else {
                s = s + "\n-- ";
            }
        }
        return s;
    }
}
