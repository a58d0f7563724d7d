/*
 * Converts a set of Grasshopper objects into a base64 text snippet and places such a snippet back
 * into a document. SerializeSnippet writes the objects into a binary archive chunk, reads them
 * back into a scratch document, removes wires whose source is not in that copy, and serialises the
 * copy again; it also returns component references in reading order. PlaceSnippet decodes the
 * snippet, gives the objects new ids, centres them on a point, merges them and expires them.
 * ReadDocument is the decode path both methods share, and it throws on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace Overlay
{
    internal static class SnippetSerializer
    {
        private const string SnippetMarker = "ElteNexPieSnippet";

        public static string SerializeSnippet(
            GH_Document document,
            System.Collections.Generic.IList<IGH_DocumentObject> objects,
            out System.Collections.Generic.List<PieMenu.Model.ComponentRef> components)
        {
            // Objects without attributes are skipped. Sorting by top rounded to tens, then by
            // left, groups objects into rows that are read left to right. Example: tops 102 and 98
            // both round to 10 and are ordered by Left, while top 116 rounds to 12 and comes after
            // them.
            components = (
                from obj in objects
                    where obj.Attributes != null
                    orderby Math.Round(
                        obj.Attributes.Bounds.Top / 10.0),
                        obj.Attributes.Bounds.Left
                        select obj)
                        .Select(
                            obj => new PieMenu.Model.ComponentRef(
                                obj.ComponentGuid,
                                obj.Name
                            )
                        )
                        .ToList<PieMenu.Model.ComponentRef>();
            GH_Archive archive =
                new GH_Archive();
            archive.CreateNewRoot(true);
            document.Write(
                archive.GetRootNode.CreateChunk(
                    ResourceStrings.Strings.SnippetChunkName()
                ),
                objects
            );
            // Reading the archive back gives an independent copy, so its wires can be cut without
            // touching the source document.
            GH_Document copy =
                ReadDocument(archive.Serialize_Binary());
            foreach (
                IGH_Param param in
                    copy.Objects.SelectMany(GetInputParams)
                            )
            {
                // Sources is copied with ToList because RemoveSource changes it during the loop.
                foreach (
                    IGH_Param source in
                        param
                            .Sources
                            .ToList<IGH_Param>()
                )
                {
                    IGH_DocumentObject owner
                        = source
                            .Attributes?
                            .GetTopLevel?
                            .DocObject;
                    // A wire is kept only if its source's top-level object exists in the copy, so
                    // inputs from objects outside the selection are removed.
                    if (owner == null
                        || copy.FindObject(
                        owner.InstanceGuid,
                        true) == null)
                    {
                        param.RemoveSource(source);
                    }
                }
            }
            GH_Archive cleanArchive
                = new GH_Archive();
            cleanArchive.CreateNewRoot(true);
            copy.Write(
                cleanArchive.GetRootNode.CreateChunk(
                    ResourceStrings.Strings.SnippetChunkName()
                ),
                copy.Objects.ToList<IGH_DocumentObject>()
            );
            return Convert.ToBase64String(
                cleanArchive.Serialize_Binary());
        }

        /// <summary>
        /// Returns the added objects. A snippet that cannot be decoded, or that holds no objects,
        /// yields an empty list; decode failures are logged rather than thrown.
        /// </summary>
        public static System.Collections.Generic.List<IGH_DocumentObject> PlaceSnippet(
            GH_Document document,
            string snippet,
            System.Drawing.PointF location)
        {
            GH_Document snippetDocument;
            try
            {
                snippetDocument = ReadDocument(
                    Convert.FromBase64String(snippet));
            }
            catch (Exception e)
            {
                App.Dialogs.Logger.LogMessage(
                    ResourceStrings.Strings.SnippetLoadFailed()
                        + e.Message
                );
                return new System.Collections.Generic.List<IGH_DocumentObject>();
            }
            if (snippetDocument.ObjectCount == 0)
            {
                return new System.Collections.Generic.List<IGH_DocumentObject>();
            }
            // New instance ids let the same snippet be placed repeatedly without clashing with
            // objects already in the document.
            snippetDocument.MutateAllIds();
            System.Drawing.RectangleF bounds =
                System.Drawing.RectangleF.Empty;
            foreach (
                IGH_DocumentObject documentObject in
                    snippetDocument.Objects)
            {
                // Layout is recomputed so that Bounds is valid before the union.
                documentObject.Attributes.ExpireLayout();
                documentObject.Attributes.PerformLayout();
                bounds =
                    bounds.IsEmpty
                        ? documentObject.Attributes.Bounds
                        :
                        System.Drawing.RectangleF.Union(
                            bounds,
                            documentObject.Attributes.Bounds);
            }
            // The offset moves the centre of the union onto location, rounded to whole units.
            // Example: bounds (100,50,200,80) have centre (200,90), so location (500,300) gives an
            // offset of (300,210).
            snippetDocument.TranslateObjects(
                new System.Drawing.Size(
                    (int)
                        Math.Round(
                            location.X - (bounds.Left + bounds.Width / 2f)
                        ),
                    (int)
                        Math.Round(
                            location.Y - (bounds.Top + bounds.Height / 2f)
                        )
                ), false
            );
            // The list is captured before the merge; it is both what gets expired and what is
            // returned.
            System.Collections.Generic.List<IGH_DocumentObject> placedObjects
                = snippetDocument.Objects.ToList<IGH_DocumentObject>();
            document.MergeDocument(snippetDocument);
            foreach (IGH_DocumentObject placed in placedObjects)
            {
                placed.Attributes.ExpireLayout();
                IGH_ActiveObject activeObject = placed as IGH_ActiveObject;
                if (activeObject != null)
                {
                    activeObject.ExpireSolution(false);
                }
            }
            return placedObjects;
        }

        /// <summary>
        /// Throws InvalidOperationException if the archive, the chunk or the document cannot be
        /// read.
        /// </summary>
        private static GH_Document ReadDocument(byte[] data)
        {
            GH_Archive archive = new GH_Archive();
            if (!archive.Deserialize_Binary(data))
            {
                throw new InvalidOperationException(
                    ResourceStrings.Strings.ArchiveReadFailed());
            }
            GH_IReader reader =
                archive.GetRootNode.FindChunk(
                    ResourceStrings.Strings.SnippetChunkName()
                )
                ?? throw new InvalidOperationException(
                    ResourceStrings.Strings.ChunkMissing());
            GH_Document snippetDocument =
                new GH_Document();
            if (!snippetDocument.Read(reader))
            {
                throw new InvalidOperationException(
                    ResourceStrings.Strings.DocumentReadFailed());
            }
            return snippetDocument;
        }

        /// <summary>
        /// A standalone parameter yields itself, a component yields its input parameters, and any
        /// other object yields nothing.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<IGH_Param> GetInputParams(
            IGH_DocumentObject documentObject)
        {
            IGH_Param param = documentObject as IGH_Param;
            IGH_Component component;
            return param != null
                ? new IGH_Param[]
                    {
                        param
                    }
                : ((component = (documentObject as IGH_Component)) != null)
                    ? component.Params.Input
                    : Enumerable.Empty<IGH_Param>();
        }
    }
}
