/*
 * Plain holder for the path of a trajectory to replay.
 */
using PridaNix;
using UnityEngine;

public class ReplayInfo
{
    public string trajectoryPath;
}
