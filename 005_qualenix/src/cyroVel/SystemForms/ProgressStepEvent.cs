namespace cyroVel.SystemForms
{
    /// <summary>
    /// Шаг монитора задач: подпись первой задачи, средний процент по задачам и число задач.
    /// </summary>
    public delegate void ProgressStepEvent(string caption, int percent, int task_count);
}
