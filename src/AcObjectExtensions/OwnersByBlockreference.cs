/*
 * Pairs a block reference's id with the id of the block table record that owns it, both captured
 * at construction; OwnersByBlockreference is a plain list of such pairs.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    /// <summary>
    ///     Blockreferenz und der Blocktabelleneintrag, in dem sie steht
    /// </summary>
    internal class OwnerByBlockreference
    {
        internal ObjectId BlockReferenceId;
        internal ObjectId OwnerId;

        internal OwnerByBlockreference(BlockReference _br)
        {
            BlockReferenceId = _br.ObjectId;
            OwnerId = _br.OwnerId;
        }
    }

    internal class OwnersByBlockreference : List<OwnerByBlockreference>
    {
    }
}
