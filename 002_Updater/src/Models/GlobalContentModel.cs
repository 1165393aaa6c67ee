/*
 * Payload of a content-key lookup; Content holds JSON text that is deserialized a second time.
 */
namespace Updater.Models;

public class GlobalContentModel
{
    public string Content { get; set; }
}
