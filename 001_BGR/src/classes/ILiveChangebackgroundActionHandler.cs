/*
 * Declares one call applying background settings to a handler and returning an integer.
 */
using BGR.classes;

namespace BGR.classes
{
    public interface ILiveChangebackgroundActionHandler
    {
        int UpdatebackgroundAction(Globals.bgMode Mode, string backgroundImagePath, int nOpacity, int nBlurFactor, bool bKeepAspectRatio, bool bForceBGUpdate);
    }
}
