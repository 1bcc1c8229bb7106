/*
 * Two-value run state that MainWindow flips between stopped and polling.
 */
namespace Prirador.InfoPath.CovertingApp
{
    enum ConvertApplicationState
    {
        offline = 0,
        online = 1
    }
}
