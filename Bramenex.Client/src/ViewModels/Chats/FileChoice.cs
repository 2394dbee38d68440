using System.Windows.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>One of the chat's files in the preview's file list; choosing it shows it.</summary>
public sealed record FileChoice(string Name, bool IsCurrent, ICommand ChooseCommand);
