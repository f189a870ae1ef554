/*
 * Stress-tests playback of one sound object by starting instances until amount is reached and, if
 * enabled, re-randomizing both input parameters of every instance each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TatTester : MonoBehaviour
    {
    private Transform testTransform;
    public TatSoundObject testObject;
    public int amount = 0;
    public bool randomizeParameters = true;
    public Vector2 randomParameterRange = new Vector2();

    public List<TatInstance> instances = new List<TatInstance>();

    private void Start()
        {
        testTransform = transform;
        }

    private void Update()
        {
        // Only one instance is started per frame, so reaching amount takes that many frames;
        // lowering amount removes none.
        if (instances.Count < amount)
            {
            if (randomizeParameters) instances.Add(testObject.Play(testTransform, Random.Range(randomParameterRange.x, randomParameterRange.y)));
            else instances.Add(testObject.Play(testTransform));
            }

        if (randomizeParameters)
            {
            for (int i = 0; i < instances.Count; i++)
                {
                instances[i].InputParameter01 = Random.Range(randomParameterRange.x, randomParameterRange.y);
                instances[i].InputParameter02 = Random.Range(randomParameterRange.x, randomParameterRange.y);
                }
            }
        }
    }
