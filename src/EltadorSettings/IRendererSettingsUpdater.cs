/*
 * Applies settings to the renderer for a set of setting group types.
 */
using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
    public interface IRendererSettingsUpdater
    {
        void ApplySettings(ISet<Type> settingGroup);
    }
}
