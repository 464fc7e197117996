namespace cyroVel.Controls.SQL
{
    /// <summary>
    /// Имена, под которыми поле и его таблица-владелец входят в текст SQL-запроса.
    /// </summary>
    public interface ISQLFieldComposer<T>
    {
        string getFieldName(T field);

        string getOwnerName(T field);

        T getOwner(T field);
    }
}
