/*
 * Abstract base for image editors. It keeps the picture view and input element passed to its
 * constructor, and leaves editor mode, setup, ending, command and shortcut handling, help topic
 * and drawing to each subclass. Every mouse and scroll handler is virtual and by default only
 * passes the event on to the picture view. A subclass that overrides one decides whether the view
 * still sees that event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BGR.classes;
using BGR.ToolMenuPanels;

namespace BGR.BaseClasses
{
    /// <summary>
    /// Base of the image editors. Input the editor doesn't handle itself goes on to the picture
    /// view, so scrolling and zooming keep working while an editor is active.
    /// </summary>
    public abstract class CBaseImageEditor : IBaseImageEditor, IOutputEventListener
    {
        #region variables

        /// <summary>
        /// Target of every forwarded input event and the source of the image width. Each method
        /// that uses it would throw if it were null.
        /// </summary>
        protected IPictureView m_PictureView;
        /// <summary>
        /// Mouse positions are read relative to this element, in picture coordinates.
        /// </summary>
        protected IInputElement m_InputElement;

        #endregion variables

        #region constructor

        /// <summary>
        /// Neither argument is checked, so a null shows up only on first use.
        /// </summary>
        public CBaseImageEditor(IPictureView pictureView, IInputElement inputElement)
        {
            m_PictureView = pictureView;
            m_InputElement = inputElement;
        }

        #endregion constructor

        #region IBaseImageEditor

        public abstract Globals.editorMode EditorMode { get; }

        public abstract void Init(IImageEditorPanel editorPanel);

        public abstract int EndTool(bool bBreak);

        public abstract bool HandleCommand(MainCommands command);

        public abstract void ExecuteShortCut(string sCommand);

        public abstract string GetHelpTopic();

        /// <summary>
        /// Delegates to the picture view, so the width is whatever the view reports and is not
        /// stored by the editor.
        /// </summary>
        public double getActualImageWidth()
        {
            return m_PictureView.getImageWidth();
        }

        #endregion IBaseImageEditor

        #region IOutputEventListener

        public abstract void OnRender(DrawingContext dc, Size renderSize);

        #endregion IOutputEventListener

        #region IInputEventListener

        /// <summary>
        /// An override that does not call this base method keeps the event from the picture view.
        /// The same holds for each handler below.
        /// </summary>
        public virtual void OnLeftMouseDown(Object sender, MouseButtonEventArgs e)
        {
            m_PictureView.OnLeftMouseDown(sender, e);
        }

        public virtual void OnLeftMouseUp(Object sender, MouseButtonEventArgs e)
        {
            m_PictureView.OnLeftMouseUp(sender, e);
        }

        public virtual void OnRightMouseUp(Object sender, MouseButtonEventArgs e)
        {
            m_PictureView.OnRightMouseUp(sender, e);
        }

        public virtual void OnMouseMove(Object sender, MouseEventArgs e)
        {
            m_PictureView.OnMouseMove(sender, e);
        }

        public virtual void OnMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            m_PictureView.OnMouseWheel(sender, e);
        }

        public virtual void OnScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            m_PictureView.OnScrollChanged(sender, e);
        }

        public virtual void OnMouseLeave(Object sender, MouseEventArgs e)
        {
            m_PictureView.OnMouseLeave(sender, e);
        }

        #endregion IInputEventListener
    }
}
