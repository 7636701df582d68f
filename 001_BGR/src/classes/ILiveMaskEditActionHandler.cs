/*
 * Declares calls updating mask mode, brush width and background transparency, then applying or
 * resetting mask edits.
 */
using BGR.classes;

namespace BGR.classes
{
    public interface ILiveMaskEditActionHandler
    {
        void Update_MaskMode(Globals.MaskEditMode MaskMode);
        void Update_BrushWidth(int nWidth);
        void Update_BG_Transparency(int nValue);
        void ApplyMaskEditChanges(bool bBreak);
        void ResetMaskEditChanges();      
    }
}
