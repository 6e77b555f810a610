/*
 * Extends ICommand with a read-only event name that implementers supply.
 */
using System.Windows.Input;

namespace Lantavik.Util.AutoLoad
{
    // 绑定的命令，只有实现了该接口，才会在事件值改变时被触发
    public interface IEventCommand : ICommand
    {
        string EventName { get; }
    }
}
