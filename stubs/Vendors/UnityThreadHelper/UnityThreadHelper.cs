// Stand-in for UnityThreadHelper (the threading helper package): CreateThread runs the action on a real background thread.
using System;
using System.Threading;
using UnityEngine;

public static class UnityThreadHelper
{
    public static Thread CreateThread(Action action)
    {
        var thread = new Thread(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
        thread.IsBackground = true;
        thread.Start();
        return thread;
    }
}
