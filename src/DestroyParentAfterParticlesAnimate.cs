/*
 * Polls once per Update until the particle system is missing or no longer alive, then destroys
 * this object's parent. The wait uses this component's destroy token, so destroying the parent,
 * which takes this child with it, ends the loop.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DestroyParentAfterParticlesAnimate : MonoBehaviour
{
    [SerializeField] ParticleSystem _particleSystem;
    
    private void Start()
    {
        DestroyThisAfterParticlesAnimate(this.GetCancellationTokenOnDestroy()).Forget();
    }

    async UniTaskVoid DestroyThisAfterParticlesAnimate(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            await UniTask.WaitUntil(() => _particleSystem == null || !_particleSystem.IsAlive(),
                PlayerLoopTiming.Update, cancellationToken);
            
            if (this.transform != null && this.transform.parent != null && this.transform.parent.gameObject != null)
                Destroy(this.transform.parent.gameObject);
        }
    }
}
