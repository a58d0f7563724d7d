using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using NoiseTextures;
using NoiseTextures.Components;
using Xunit;
using static Alravio.Tests.Gh;
using static App.Localization.StringTable;

namespace Alravio.Tests
{
    // What a user does on the canvas with the Noise Textures components: place, wire, move, delete, drag a slider;
    // each change is one undo step that redoes, and the values downstream follow.
    public class EditorTests
    {
        private static PointF Grip(IGH_Param p, bool output)
        {
            p.Attributes.GetTopLevel.PerformLayout();
            return output ? p.Attributes.OutputGrip : p.Attributes.InputGrip;
        }

        private static PointF Centre(IGH_DocumentObject obj)
        {
            obj.Attributes.PerformLayout();
            var b = obj.Attributes.Bounds;
            return new PointF(b.X + b.Width / 2, b.Y + b.Height / 2);
        }

        // A points panel and a slider on the left, a watch panel on the right, the component (placed or added) between.
        private static (GH_Document Doc, UserCanvas Canvas, GH_Panel Points, GH_NumberSlider Scale, GH_Panel Watch) Sheet()
        {
            var doc = new GH_Document();
            var points = Panel(doc, Pts((0.1, 0.2, 0.3), (0.6, 0.5, 0.4)));
            var scale = Slider(doc, 3, null);
            scale.Attributes.Pivot = new PointF(0, 200);
            var watch = Panel(doc, "");
            watch.Attributes.Pivot = new PointF(600, 0);
            return (doc, new UserCanvas(doc), points, scale, watch);
        }

        private static NoiseTextureComponent Wired((GH_Document Doc, UserCanvas Canvas, GH_Panel Points, GH_NumberSlider Scale, GH_Panel Watch) s)
        {
            var c = s.Doc.Objects.OfType<NoiseTextureComponent>().Single();
            s.Canvas.Drag(Grip(s.Points, true), Grip(In(c, GetString128()), false));
            s.Canvas.Drag(Grip(In(c, GetString181()), false), Grip(s.Scale, true)); // From the input: a wire backwards.
            s.Canvas.Drag(Grip(Out(c, GetString245()), true), Grip(s.Watch, false));
            return c;
        }

        private static string[] Shown(GH_Panel panel) => panel.VolatileData.AllData(false).Select(g => g.ToString()).ToArray();

        [Fact]
        public void PlaceWireAndMove_AreOneUndoStepEachAndRedoGivesBackTheSameDocument()
        {
            var s = Sheet();
            s.Canvas.PendingPlacement = Instances.ComponentServer.EmitObjectProxy(ComponentIds.NoiseTexture);
            s.Canvas.Click(new PointF(300, 20));
            var c = Wired(s);
            var fac = Shown(s.Watch);
            Assert.Equal(2, fac.Length);
            s.Canvas.Drag(Centre(c), new PointF(Centre(c).X + 50, Centre(c).Y + 30));
            Assert.Equal(new PointF(350, 50), c.Attributes.Pivot);

            s.Doc.UndoServer.Undo();
            Assert.Equal(new PointF(300, 20), c.Attributes.Pivot);
            s.Doc.UndoServer.Undo();
            Assert.Equal(0, s.Watch.SourceCount);
            s.Doc.UndoServer.Undo();
            Assert.Empty(In(c, GetString181()).Sources);
            s.Doc.UndoServer.Undo();
            Assert.Empty(s.Points.Recipients);
            s.Doc.UndoServer.Undo();
            Assert.Empty(s.Doc.Objects.OfType<NoiseTextureComponent>());

            for (int i = 0; i < 5; i++) s.Doc.UndoServer.Redo();
            var back = s.Doc.Objects.OfType<NoiseTextureComponent>().Single();
            Assert.Equal(c.InstanceGuid, back.InstanceGuid);
            Assert.Equal(new PointF(350, 50), back.Attributes.Pivot);
            Assert.Same(s.Scale, In(back, GetString181()).Sources.Single());
            Assert.Same(Out(back, GetString245()), s.Watch.Sources.Single());
            Assert.Equal(fac, Shown(s.Watch));
        }

        [Fact]
        public void Delete_TakesTheWiresAlongAndUndoPutsBothEndsBack()
        {
            var s = Sheet();
            var placed = Add<NoiseTextureComponent>(s.Doc, ComponentIds.NoiseTexture);
            placed.Attributes.Pivot = new PointF(300, 20);
            var c = Wired(s);
            var fac = Shown(s.Watch);
            s.Canvas.Click(Centre(c));
            s.Canvas.Key(Keys.Delete);
            Assert.Equal(3, s.Doc.ObjectCount);
            Assert.Empty(s.Scale.Recipients);
            Assert.Empty(Shown(s.Watch));

            s.Doc.UndoServer.Undo();
            var back = s.Doc.Objects.OfType<NoiseTextureComponent>().Single();
            Assert.Same(s.Points, In(back, GetString128()).Sources.Single());
            Assert.Same(Out(back, GetString245()), s.Watch.Sources.Single());
            Assert.Equal(fac, Shown(s.Watch));
            s.Doc.UndoServer.Redo();
            Assert.Equal(3, s.Doc.ObjectCount);
        }

        [Fact]
        public void Wire_DroppedOnAWiredInputReplacesItsWireAndUndoReconnectsTheOldOne()
        {
            var s = Sheet();
            Add<NoiseTextureComponent>(s.Doc, ComponentIds.NoiseTexture).Attributes.Pivot = new PointF(300, 20);
            var c = Wired(s);
            var other = Slider(s.Doc, 7, null);
            other.Attributes.Pivot = new PointF(0, 300);
            s.Canvas.Drag(Grip(other, true), Grip(In(c, GetString181()), false));
            Assert.Same(other, In(c, GetString181()).Sources.Single());
            Assert.Empty(s.Scale.Recipients);
            s.Doc.UndoServer.Undo();
            Assert.Same(s.Scale, In(c, GetString181()).Sources.Single());
        }

        [Fact]
        public void SliderGrip_DragChangesTheValueAndWhatFollowsAsOneUndoStep()
        {
            var s = Sheet();
            Add<NoiseTextureComponent>(s.Doc, ComponentIds.NoiseTexture).Attributes.Pivot = new PointF(300, 20);
            Wired(s);
            var fac = Shown(s.Watch);
            var attributes = (GH_NumberSliderAttributes)s.Scale.Attributes;
            float y = Centre(s.Scale).Y;
            s.Canvas.Drag(new PointF(attributes.GripX, y), new PointF(attributes.GripX + 40, y));
            Assert.True(s.Scale.Slider.Value > 3);
            Assert.NotEqual(fac, Shown(s.Watch));
            s.Doc.UndoServer.Undo();
            Assert.Equal(3m, s.Scale.Slider.Value);
            Assert.Equal(fac, Shown(s.Watch));
        }
    }
}
