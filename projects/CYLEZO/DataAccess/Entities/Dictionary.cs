/*
 * Holds one dictionary entry: a type id, a value id and its text. Two entries are equal when both
 * ids match, whatever their text, and the hash combines the same two ids so equal entries hash
 * alike.
 */
namespace CYLEZO.DataAccess.Entities
{
    public class Dictionary
    {
        #region Fields

        private int idDictionaryType;

        private int idDictionaryValue;

        private string dictionaryValue;

        #endregion        

        public override bool Equals(object obj)
        {
            var comparer = obj as Dictionary;
            if (comparer == null)
            {
                return false;
            }

            if (!Equals(IdDictionaryType, comparer.IdDictionaryType)) return false;
            if (!Equals(IdDictionaryValue, comparer.IdDictionaryValue)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // For type 1 and value 2, the hash is (13*7+1)*7+2 = 646. Large ids wrap around
            // silently in the default unchecked context.
            hash = (hash * 7) + IdDictionaryType.GetHashCode();
            hash = (hash * 7) + IdDictionaryValue.GetHashCode();
            return hash;
        }

        public virtual int IdDictionaryType
        {
            get { return idDictionaryType; }
            set { idDictionaryType = value; }
        }

        public virtual int IdDictionaryValue
        {
            get { return idDictionaryValue; }
            set { idDictionaryValue = value; }
        }

        public virtual string DictionaryValue
        {
            get { return dictionaryValue; }
            set { dictionaryValue = value; }
        }
    }
}
