// Stand-in for the sound engine: posted events and stops are recorded as "sound" events; nothing is played.
using UnityEngine;

public enum AkCurveInterpolation { AkCurveInterpolation_Linear = 4 }

public static class AkSoundEngine
{
    static uint next = 1;
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        StandIn.Events.Log("sound", $"{eventName} on {(gameObject ? gameObject.name : "nothing")}");
        return next++;
    }
    // Game parameters (e.g. voice volume) only steer playback, so nothing is kept.
    public static void SetRTPCValue(string name, float value, GameObject gameObject) { }
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation curve)
        => StandIn.Events.Log("sound", $"stop {playingId} over {transitionDuration} ms");
}
