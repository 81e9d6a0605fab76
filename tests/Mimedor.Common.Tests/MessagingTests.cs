/*
 * Sends an ErrorMessage through SerializationHelper the way both ends of the process messaging do,
 * and checks that it is read back intact and that PrepareMessage removes console colour codes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mimedor.SoftwareFactory.SharedMessaging;
using Xunit;

namespace Mimedor.Common.Tests;

public class MessagingTests
{
    [Fact]
    public void A_message_wrapped_escaped_and_read_back_by_its_short_name_keeps_its_values()
    {
        var sent = new ErrorMessage { Message = "line one\nline <two>", ParentId = Guid.NewGuid() };

        // The sending side, as ProcessManager.Send writes one line.
        var inner = SerializationHelper.PrepareMessage(SerializationHelper.SerializeToXml(sent));
        // Regex.Escape turns newlines into escape sequences, so the whole wrapper fits on one
        // line; Regex.Unescape below reverses it.
        var line = Regex.Escape(SerializationHelper.SerializeToXml(new MessageWrapper(sent.GetType().Name, inner)));
        Assert.DoesNotContain("\n", line);

        // The receiving side, as ProcessManager maps the IMessage types of the assembly.
        var mapping = typeof(IMessage).Assembly.GetTypes()
            .Where(x => x.IsAssignableTo(typeof(IMessage)) && !x.IsAbstract && !x.IsInterface)
            .ToDictionary(x => x.Name, x => x);
        var wrapper = SerializationHelper.DeserializeFromXml<MessageWrapper>(Regex.Unescape(line));
        var received = Assert.IsType<ErrorMessage>(SerializationHelper.DeserializeFromXml(mapping[wrapper.Type], wrapper.Message));

        Assert.Equal(sent.Message, received.Message);
        Assert.Equal(sent.ParentId, received.ParentId);
    }

    [Fact]
    public void PrepareMessage_strips_console_colour_codes_and_control_character_references()
    {
        // The escape characters arrive as XML character references; both they and the colour
        // sequences after them are removed.
        Assert.Equal("built ok", SerializationHelper.PrepareMessage("&#x1B;[32mbuilt ok&#x1B;[0m"));
    }
}
