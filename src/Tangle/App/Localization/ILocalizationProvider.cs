using Cysharp.Threading.Tasks;

namespace Tangle.App.Localization
{
    /// <summary>Texts by table and key, formatted with the given arguments.</summary>
    public interface ILocalizationProvider
    {
        ILocalizedResult GetLocalizedResult(LocalizedTableName table, string stringId, params object[] args);
        bool TryGetLocalizedResult(LocalizedTableName table, string stringId, out ILocalizedResult result, params object[] args);
    }

    /// <summary>A text in the current language, read when shown.</summary>
    public interface ILocalizedResult
    {
        UniTask<string> GetLocalizedStringAsync();

        /// <summary>The text formatted with these arguments instead of the ones it was made with.</summary>
        UniTask<string> GetLocalizedStringAsync(params object[] overrideArgs);
    }
}
