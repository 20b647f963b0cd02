/*
 * WaitingForOther is fixed at 200, so Start takes the value 201.
 */
namespace SelsaNia.Screens.Net
{
    enum SelsaNiaNetLoadState
    {
        LoadStart,
        Synchronize,
        WaitingForOther = 200,
        Start
    }
}
