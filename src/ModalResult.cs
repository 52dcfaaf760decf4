/*
 * Three results a modal can end with; Unknown is the default value.
 */
namespace DragonPop
{
    public enum ModalResult
    {
        Unknown,
        Ok,
        Cancel
    }
}
