/*
 * Names the five stages of the welcome flow, from Question to Model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

public enum WelcomeStep
{
    Question,
    Team,
    Own,
    Other,
    Model,
}
