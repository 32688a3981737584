/*
 * Turns stored bits whose payload is a raw JObject into typed bit models, and turns typed bits
 * back into JObject-payload bits. The string in each bit's type picks the model. Sticky bits also
 * have missing fields filled in after conversion. Unrecognized types are logged and yield null,
 * and the batch conversion drops them, so its result can be shorter than its input. Both batch
 * methods return deferred LINQ queries: no conversion happens until the result is enumerated, and
 * it runs again on every enumeration.
 */
using JalroLix.AbsurdServer;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Tangle
{
    public static class BitUtils
    {
        /// <summary>
        /// The type match is an exact, case-sensitive string comparison, so "Sticky" or "image "
        /// falls through to the warning. Only the sticky case does any post-processing.
        /// </summary>
        public static AbstractBit ConvertJObjectBitToGenericBit(Bit<JObject> jObjectBit, ITangleLogger logger)
        {
            switch (jObjectBit.type)
            {
                case "browser":
                    return jObjectBit.CloneFromJObjectTo<BrowserBitModel>();
                case "smartUrl":
                    return jObjectBit.CloneFromJObjectTo<SmartUrlBitModel>();
                case "countdown":
                    return jObjectBit.CloneFromJObjectTo<CountdownBitModel>();
                case "image":
                    return jObjectBit.CloneFromJObjectTo<ImageBitModel>();
                case "room":
                    return jObjectBit.CloneFromJObjectTo<RoomBitModel>();
                case "stacky":
                    return jObjectBit.CloneFromJObjectTo<StackyBitModel>();
                case "sticky":
                    var stickyModel = jObjectBit.CloneFromJObjectTo<StickyBitModel>();
                    // Older sticky payloads can lack the author and edit-time fields. This fills
                    // them from the bit's own metadata before the model is handed out.
                    stickyModel = UpgradeStickyModelIfOutdated(stickyModel);
                    return stickyModel;
                case "whiteboard":
                    return jObjectBit.CloneFromJObjectTo<WhiteboardBitModel>();
            }

            // Returning null instead of throwing lets one unknown bit pass through a batch without
            // stopping the rest; ConvertJObjectBitsToGenericBits filters these nulls out.
            logger.Warning("BitUtils error - Unrecognized bit type: " + jObjectBit.type);
            return null;
        }

        public static IEnumerable<AbstractBit> ConvertJObjectBitsToGenericBits(IEnumerable<Bit<JObject>> jObjectBits, ITangleLogger logger)
        {
            // Select is lazy, so the warning for an unknown type is logged each time the result is
            // enumerated. Enumerating it twice logs twice and builds new model instances twice.
            var parsedBits = jObjectBits
                .Select(bit => ConvertJObjectBitToGenericBit(bit, logger))
                .Where(bit => bit != null); // Filter out bits that are not of a supported type;
            return parsedBits;
        }

        /// <summary>
        /// Copies every metadata field one by one and reserializes only the payload through
        /// JObject.FromObject. A metadata field added to Bit would have to be added here too. Like
        /// the method above, the conversion is deferred until enumeration.
        /// </summary>
        public static IEnumerable<Bit<JObject>> BitsToJObjectBits<TBitData>(IEnumerable<Bit<TBitData>> bits)
        {
            var jobjectBits = bits.Select(bit =>
            {
                var newBit = new Bit<JObject>();
                newBit.appId = bit.appId;
                newBit.bitId = bit.bitId;
                newBit.createdAt = bit.createdAt;
                newBit.updatedAt = bit.updatedAt;
                newBit.isPrivate = bit.isPrivate;
                newBit.serverId = bit.serverId;
                newBit.type = bit.type;
                newBit.userId = bit.userId;
                newBit.data = JObject.FromObject(bit.data);
                return newBit;
            });
            return jobjectBits;
        }

        /// <summary>
        /// Mutates the given bit's data in place and returns the same instance. uint.MinValue is 0,
        /// so an author ID of 0 counts as missing: with LastAuthorID 0 and userId 42, LastAuthorID
        /// becomes 42. A null edit time takes updatedAt.
        /// </summary>
        private static Bit<StickyBitModel> UpgradeStickyModelIfOutdated(Bit<StickyBitModel> stickyModel)
        {
            // If LastAuthorID is missing, fall back to UserID
            if (stickyModel.data.LastAuthorID == uint.MinValue)
                stickyModel.data.LastAuthorID = stickyModel.userId;
            
            // if LastEditedTimestamp is missing, fallback to Updated_At
            if (stickyModel.data.LastEditedTimestamp == null)
                stickyModel.data.LastEditedTimestamp = stickyModel.updatedAt;
            
            return stickyModel;
        }
    }
}
