// Stand-in for UnityEngine.AddressableAssets (Addressables package): there are no asset bundles, so the
// program registers the assets under their addresses with the stand-in hook
// `Addressables.Register(key, asset)`. LoadAssetAsync answers from them in a later frame; an unknown key,
// or an asset not of the requested type, fails the operation with an InvalidKeyException. Release takes
// the handle or the loaded asset and invalidates the handle.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }

        public InvalidKeyException() { }
        public InvalidKeyException(string message) : base(message) { }

        public InvalidKeyException(object key, Type type)
        {
            Key = key;
            Type = type;
        }

        public override string Message => Key != null ? $"{base.Message}, Key={Key}, Type={Type}" : base.Message;
    }

    public static class Addressables
    {
        static readonly Dictionary<string, object> s_Assets = new Dictionary<string, object>();
        static readonly List<(ResourceOperation op, object asset)> s_Loaded = new List<(ResourceOperation, object)>();

        static Addressables() => EngineLoop.ResetHandlers += () => { s_Assets.Clear(); s_Loaded.Clear(); };

        // Stand-in hook: makes an asset loadable under an address.
        public static void Register(string key, object asset) => s_Assets[key] = asset;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            AsyncOperationHandle<TObject> handle = default;
            handle = ResourceOperation<TObject>.Start(() =>
            {
                if (!(key is string address && s_Assets.TryGetValue(address, out var asset) && asset is TObject result))
                    throw new InvalidKeyException(key, typeof(TObject));
                s_Loaded.Add((handle.RawOp, result));
                return result;
            });
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        public static void Release(AsyncOperationHandle handle)
        {
            var op = handle.Op;
            op.m_Version++;
            s_Loaded.RemoveAll(l => l.op == op);
        }

        public static void Release<TObject>(TObject obj)
        {
            int i = s_Loaded.FindIndex(l => ReferenceEquals(l.asset, obj));
            if (i < 0)
            {
                Debug.LogError("Addressables.Release was called on an object that Addressables was not previously aware of.  Thus nothing is being released");
                return;
            }
            s_Loaded[i].op.m_Version++;
            s_Loaded.RemoveAt(i);
        }
    }
}
