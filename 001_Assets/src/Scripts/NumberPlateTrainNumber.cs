/*
 * On Start, shows the parent Train's trainNumber plus one; without a parent Train the plate is
 * left unchanged.
 */
using UnityEngine;

public class NumberPlateTrainNumber : NumberPlate
{
    private void Start()
    {
        Train train = GetComponentInParent<Train>();

        if (train != null)
        {
            setNumber(1 + train.trainNumber);
        }
    }
}
