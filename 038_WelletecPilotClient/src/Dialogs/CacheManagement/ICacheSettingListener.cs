/*
 * Callbacks from cache settings to their owner, covering save availability, info text and warning
 * text, plus a separate checkbox change listener.
 */
namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    internal interface ICacheSettingListener
    {
        void RaiseCanSave();
        void ChangeInfo(string info);
        void ChangeWarning(string warning);
    }

    public interface ICheckChangeListener
    {
        void CheckedChange(bool isChecked);
    }
}
