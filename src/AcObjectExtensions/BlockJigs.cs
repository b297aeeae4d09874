/*
 * Two jigs let the user drag a block reference on screen: BlockRefJig moves its insertion point
 * and BlockJigRotate turns it around that point. In each, Sampler reads the cursor input into a
 * field and answers NoChange when the value equals the previous one, so AutoCAD skips Update.
 * Otherwise, Update writes that field onto the entity. Both start from the reference's current
 * value, so a first sample at the same spot is NoChange.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    /// <summary>
    ///     Jig für den Einfügepunkt einer Blockreferenz
    /// </summary>
    internal class BlockRefJig : EntityJig
    {
        private Point3d mPosition;

        internal BlockRefJig(BlockReference _br) : base(_br)
        {
            mPosition = _br.Position;
        }

        protected override SamplerStatus Sampler(JigPrompts _Prompts)
        {
            PromptPointResult _ppr = _Prompts.AcquirePoint(new JigPromptPointOptions("\nEinfügepunkt: "));
            if (_ppr.Status != PromptStatus.OK)
            {
                // Escape or any other non-OK input cancels the jig; mPosition keeps the last
                // accepted point.
                return SamplerStatus.Cancel;
            }
            if (_ppr.Value == mPosition)
            {
                return SamplerStatus.NoChange;
            }
            mPosition = _ppr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((BlockReference)Entity).Position = mPosition;
            return true;
        }
    }

    /// <summary>
    ///     Jig für den Drehwinkel einer Blockreferenz
    /// </summary>
    internal class BlockJigRotate : EntityJig
    {
        /// <summary>
        /// Internal so that the caller can read the final angle after the drag; it is the same
        /// value Update last wrote to the entity.
        /// </summary>
        internal double mActualRotation;
        private string mMessage;

        internal BlockJigRotate(BlockReference _br, string _Message) : base(_br)
        {
            mActualRotation = _br.Rotation;
            mMessage = _Message;
        }

        protected override SamplerStatus Sampler(JigPrompts _Prompts)
        {
            JigPromptAngleOptions _opt = new JigPromptAngleOptions(mMessage);
            // The base point is read from the reference on every sample, so the rubber band always
            // starts at its insertion point.
            _opt.BasePoint = ((BlockReference)Entity).Position;
            _opt.UseBasePoint = true;
            PromptDoubleResult _pdr = _Prompts.AcquireAngle(_opt);
            if (_pdr.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            // Exact double comparison: any change of the angle leads to Update.
            if (_pdr.Value == mActualRotation)
            {
                return SamplerStatus.NoChange;
            }
            mActualRotation = _pdr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((BlockReference)Entity).Rotation = mActualRotation;
            return true;
        }
    }
}
