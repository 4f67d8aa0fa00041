namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Представлення з унікальним ідентифікатором (рядки таблиць клієнта оновлюються за ним).
    /// </summary>
    public interface IPrimaryKey
    {
        int Id { get; }
    }
}
