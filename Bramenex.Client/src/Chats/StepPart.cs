/*
 * Two values naming the parts of a step: thinking and tools.
 */
namespace Bramenex.Client.Chats;

public enum StepPart { Thinking, Tools }
