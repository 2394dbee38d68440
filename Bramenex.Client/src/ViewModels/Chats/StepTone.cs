/*
 * The three tones a step can carry: normal, waiting or failed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.ViewModels.Chats;

public enum StepTone
{
    Normal,
    Waiting,
    Failed,
}
