/*
 * A coroutine yield instruction that stays pending until Time.time reaches an end time, and can be
 * rearmed.
 */
using UnityEngine;

namespace JalroLix.Core.Unity
{
  /// <summary>
  /// https://forum.unity.com/threads/reusable-waituntil-and-waitforseconds.859184/#post-5651240
  /// </summary>
  public class ReusableWaitForSeconds : CustomYieldInstruction
  {
    private float endTime;
    
    public override bool keepWaiting => Time.time < endTime;

    public ReusableWaitForSeconds() { new ReusableWaitForSeconds(0); }
    public ReusableWaitForSeconds(float seconds) { Wait(seconds); }
    /// <summary>
    /// Returns itself so a coroutine can yield the result directly while reusing one instance.
    /// </summary>
    public ReusableWaitForSeconds Wait(float seconds) { endTime = Time.time + seconds; return this; }
  }
}
