using System;

using ObdeNix.Data;

namespace ObdeNix.PelredexObjects
{
    /// <summary>
    /// Callbacks for control events, block requests, mouse capture and function results, plus image
    /// lookup by id. GetImage's nullable return lets it report an unknown id, and
    /// RegisterCallbackOnImage takes an action for an image's description.
    /// </summary>
    public interface IDispatcher
    {
        void OnControlEvent(object sender, PelredexControlEventArgs args);
        void OnBlockRequest(object sender, BlockEventArgs args);
        void OnControlGotMouseCapture(object sender, PelredexControlEventArgs args);
        void OnFunctionReturn(object obj, FunctionResultEventArgs args);
        PelredexImageDescr? GetImage(uint imageId);
        void RegisterCallbackOnImage(uint imageId, Action<PelredexImageDescr> callback);
    }
}
