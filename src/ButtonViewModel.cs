using System.Windows.Input;

/// <summary>
/// 이름과 명령을 가지는 버튼 모델
/// </summary>
public class ButtonViewModel
{
    /// <summary>
    /// Text shown for the button. Both members have public setters, but neither raises change
    /// notification, so a binding will not see a later change.
    /// </summary>
    public string Name { get; set; }

    public ICommand Command { get; set; }

    public ButtonViewModel(string name, ICommand command)
    {
        Name = name;
        Command = command;
    }
}
