/*
 * Lists the stages of asset setup, from None through GameReady.
 */
namespace PriviTia
{
    public enum AssetsInitialization
    {
        None, Initializing, Initialized, PreparingForGame, GameReady
    }
}
