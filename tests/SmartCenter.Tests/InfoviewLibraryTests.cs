/*
 * Checks three pieces of the hosted-app library without needing the WPF presentation layer. It
 * tests how a touch message's two pointer words are split into signed points, when layout values
 * count as equal, and which message fields reach the XML written by XmlSerializer. Each test
 * builds its objects directly and asserts on the result, and the tests share no state.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using IXVEVO.PelnoRex.Library.SCHelpers;
using Ixvevo.PelnoRex.UI.Model.Messages;
using Xunit;

namespace SmartCenter.Tests
{
    /// <summary>
    /// The parts of the hosted-app library that run without PresentationCore: touch decoding,
    /// the change filters and the message and request files.
    /// </summary>
    public class InfoviewLibraryTests
    {
        [Fact]
        public void TouchMessageDecodesSignedPointsAndRepeatsCompareEqual()
        {
            // In each word the low 16 bits are X and the high 16 bits are Y. So 0x0064FFFE gives Y
            // = 0x0064 = 100 and X = 0xFFFE read as signed 16-bit = -2, while (200 << 16) | 300
            // gives X 300 and Y 200.
            var touch = new TouchEventArgs(TouchState.Move, new IntPtr(0x0064FFFE), new IntPtr((200 << 16) | 300)).Touch;

            Assert.Equal(-2, touch.FirstPoint.X);
            Assert.Equal(100, touch.FirstPoint.Y);
            Assert.Equal(300, touch.SecondPoint.X);
            Assert.Equal(200, touch.SecondPoint.Y);
            Assert.True(touch.Valid);
            // Touches compare by value: the same state and words are equal, and changing only the
            // state from Move to Up makes them differ.
            Assert.Equal(touch, new TouchEventArgs(TouchState.Move, new IntPtr(0x0064FFFE), new IntPtr((200 << 16) | 300)).Touch);
            Assert.NotEqual(touch, new TouchEventArgs(TouchState.Up, new IntPtr(0x0064FFFE), new IntPtr((200 << 16) | 300)).Touch);
        }

        [Fact]
        public void LayoutChangesOnlyWhenStateOrValidityDiffers()
        {
            var idle = new LayoutClass();
            Assert.Equal(LayoutState.Idle, idle.State);
            Assert.Equal(idle, new LayoutClass());
            // A default layout is Idle, so setting Valid alone is enough to make it unequal.
            Assert.NotEqual(idle, new LayoutClass { State = LayoutState.Idle, Valid = true });
            Assert.NotEqual(idle, new LayoutClass { State = LayoutState.Small });
        }

        [Fact]
        public void MessageFileHoldsTheAlertFieldsButNotValid()
        {
            var message = new MessageEventArgs().Message;
            message.Title = "Hello Hosted App!";
            message.Text = "An alert";
            message.Icon = "CircleCheck";
            message.Priority = AlertPriority.High;
            message.Valid = true;
            message.Action = new TsAction { Task = TsTask.Open, AppId = "app" };

            var writer = new StringWriter();
            new XmlSerializer(typeof(Message)).Serialize(writer, message);
            string xml = writer.ToString();

            Assert.Contains("<Title>Hello Hosted App!</Title>", xml);
            Assert.Contains("<Priority>High</Priority>", xml);
            Assert.Contains("PelnoRexTask=\"Open\"", xml);
            // Valid was set true above yet must not appear anywhere in the output, while the
            // action's task is written as a PelnoRexTask attribute rather than as an element.
            Assert.DoesNotContain("Valid", xml);
        }
    }
}
