/*
 * Yes, no or inconclusive answer; a default zero names no member.
 */
namespace Mimedor.SoftwareFactory.SharedMessaging;

public enum HasDestructiveChanges
{
    True = 1,
    False = 2,
    Inconclusive = 3
}
