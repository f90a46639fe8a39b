/*
 * Names the physical keys that renderer input handling listens for and collects them in
 * AllMappedKeys. KeyInputHandler subscribes every key in AllMappedKeys on each start and uses it
 * to skip duplicate additional subscriptions.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Avalonia.Input;

namespace Eltador.Renderer.Input
{
    public static class KeyInputMap
    {
        /// <summary>
        /// Each constant must be a distinct PhysicalKey, because the dictionary initializer below
        /// throws ArgumentException on a duplicate key when the class is first initialized. Each
        /// must also appear in KeyInputHandler's scancode table.
        /// </summary>
        public const PhysicalKey BimToggleKey = PhysicalKey.B;
        public const PhysicalKey CollaborationToggleKey = PhysicalKey.C;
        public const PhysicalKey EscapeKey = PhysicalKey.Escape;
        public const PhysicalKey HelpPanelToggleKey = PhysicalKey.H;
        public const PhysicalKey MiniMapToggleKey = PhysicalKey.M;
        public const PhysicalKey VideoEditorKey = PhysicalKey.V;
        public const PhysicalKey ViewManagementKey = PhysicalKey.F;
        public const PhysicalKey AssetPlacementKey = PhysicalKey.L;
        public const PhysicalKey RotateKey = PhysicalKey.R;
        public const PhysicalKey AssetScaleKey = PhysicalKey.G;
        public const PhysicalKey TranslateKey = PhysicalKey.T;
        public const PhysicalKey SiteContextKey = PhysicalKey.O;
        public const PhysicalKey AddingFrameKey = PhysicalKey.K;
        public const PhysicalKey StartPreviewKey = PhysicalKey.P;
        public const PhysicalKey DiscardVideoKey = PhysicalKey.X;
        public const PhysicalKey DeleteKey = PhysicalKey.Delete;
        /// <summary>
        /// The numeric keypad decimal key serves as a second delete key.
        /// </summary>
        public const PhysicalKey KpDeleteKey = PhysicalKey.NumPadDecimal;
        public const PhysicalKey PageUp = PhysicalKey.PageUp;
        public const PhysicalKey PageDown = PhysicalKey.PageDown;
        /// <summary>
        /// The modifier keys are listed so that their down and up events reach the held-key set
        /// behind KeyInputHandler.GetModifiers.
        /// </summary>
        public const PhysicalKey LeftShift = PhysicalKey.ShiftLeft;
        public const PhysicalKey RightShift = PhysicalKey.ShiftRight;
        public const PhysicalKey LeftCtrl = PhysicalKey.ControlLeft;
        public const PhysicalKey RightCtrl = PhysicalKey.ControlRight;
        public const PhysicalKey LeftAlt = PhysicalKey.AltLeft;
        public const PhysicalKey RightAlt = PhysicalKey.AltRight;

        /// <summary>
        /// Maps each listed key to its constant's name via nameof, e.g. PhysicalKey.B to
        /// "BimToggleKey"; its 25 entries match the 25 constants above. A constant added without an
        /// entry here leaves that key unsubscribed unless SubscribeToKey is called for it.
        /// </summary>
        public static ImmutableDictionary<PhysicalKey, string> AllMappedKeys { get; } =
            new Dictionary<PhysicalKey, string>
            {
                { BimToggleKey, nameof(BimToggleKey) },
                { CollaborationToggleKey, nameof(CollaborationToggleKey) },
                { EscapeKey, nameof(EscapeKey) },
                { HelpPanelToggleKey, nameof(HelpPanelToggleKey) },
                { MiniMapToggleKey, nameof(MiniMapToggleKey) },
                { VideoEditorKey, nameof(VideoEditorKey) },
                { ViewManagementKey, nameof(ViewManagementKey) },
                { AssetPlacementKey, nameof(AssetPlacementKey) },
                { RotateKey, nameof(RotateKey) },
                { AssetScaleKey, nameof(AssetScaleKey) },
                { TranslateKey, nameof(TranslateKey) },
                { SiteContextKey, nameof(SiteContextKey) },
                { AddingFrameKey, nameof(AddingFrameKey) },
                { StartPreviewKey, nameof(StartPreviewKey) },
                { DiscardVideoKey, nameof(DiscardVideoKey) },
                { DeleteKey, nameof(DeleteKey) },
                { KpDeleteKey, nameof(KpDeleteKey) },
                { PageUp, nameof(PageUp) },
                { PageDown, nameof(PageDown) },
                { LeftShift, nameof(LeftShift) },
                { RightShift, nameof(RightShift) },
                { LeftCtrl, nameof(LeftCtrl) },
                { RightCtrl, nameof(RightCtrl) },
                { LeftAlt, nameof(LeftAlt) },
                { RightAlt, nameof(RightAlt) },
            }.ToImmutableDictionary();
    }
}
