/*
 * Envelope for server replies; with camelCase naming, its payload is read from a "data" field.
 */
namespace Updater.Models;

public class ResponseModel<T>
{
    public T Data { get; set; }
}
