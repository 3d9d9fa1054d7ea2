/*
 * Button sets a modal message can offer, and the reply kinds, where Invalid makes CheckModal
 * report the action as unprocessed.
 */
namespace API.ViewModelServer
{
    public enum ModalMessageStyle
    {
        Affirmative,
        AffirmativeNegative,
        AffirmativeNegativeAuxiliary
    }

    public enum ModalMessageResponse
    {
        Affirmative,
        Negative,
        Auxiliary,
        Invalid
    }
}
