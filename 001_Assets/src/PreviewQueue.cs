/*
 * Bundles one queued preview render: the prefab, its rendered handler and caching and downscaling
 * options.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public struct RenderQueueEntry
{
    public GameObject itemPrefab;
    public PreviewRenderer.OnRendered onRenderedHandler;
    public bool cache;
    public float downscaleBelowSize;
    public bool isManuallyPreparedInstance;
}
