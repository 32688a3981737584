/*
 * Named cursor contract with a settable Active flag and callbacks for showing, updating and
 * hiding.
 */
namespace Tangle.App.Unity
{
    public interface ICursor
    {
        public string Name { get; }

        bool Active { get; set; }

        public void OnShow();
        public void OnUpdate();
        public void OnHide();
    }
}
