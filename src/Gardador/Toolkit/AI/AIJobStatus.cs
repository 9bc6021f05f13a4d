/*
 * Three outcomes a job reports: still running, failed, or succeeded.
 */
namespace Gardador.Toolkit.AI
{
    public enum AIJobStatus{Running, Failed, Success}
}
