using System.Collections.Generic;

namespace CADImport.Export
{
    /// <summary>Contains a set of parameters for exporting to HPGL.</summary>
    public class HPGLExportSettings : ExportSettings
    {
        /// <summary>
        /// Commands to omit. The same list is returned by IgnoreCmd and is sorted in place by
        /// HpglPainter.
        /// </summary>
        private List<HPGLCmd> _ignoreCmd;

        /// <summary>Createan instance <see cref="HPGLExportSettings"/> class.</summary>
        public HPGLExportSettings()
        {
            _ignoreCmd = new List<HPGLCmd>();
        }

        /// <summary>Copies the properties of an instance  <see cref="HPGLExportSettings"/> class.</summary>
        public override void Assign(CADPresenterSettings entity)
        {
            base.Assign(entity);
            // Other settings types copy only the base properties.
            if (entity is HPGLExportSettings)
            {
                var hpglEntity = entity as HPGLExportSettings;
                // Items are copied into the existing list, so references obtained from IgnoreCmd
                // stay valid.
                _ignoreCmd.Clear();
                _ignoreCmd.AddRange(hpglEntity._ignoreCmd);
            }
        }

        /// <summary>Commands excluded from the HPGL code.</summary>
        public List<HPGLCmd> IgnoreCmd
        {
            get { return _ignoreCmd; }
        }
    }
}
