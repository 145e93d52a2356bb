/*
 * Presents an existing table under another name by copying each of its fields into itself, while
 * Origin and AliasedTable still return the original. Indexes are rebuilt on first read against the
 * copied fields, so an alias index refers to this table's field objects, not the original's.
 */
using System;
using System.Collections.Generic;

namespace QuaraNo.Orm
{
    public class MetaDataAliasTable : MetaDataTable
    {
        public MetaDataAliasTable(string Name, iMetaDataTable Table)
        {
            if (Table == null)
            {
                throw new Exception("MetaDataAliasTable reference table is null");
            }

            _Name = Name;
            _table = Table;
            // Copy gives this table its own field objects, which is why indexes must be remapped
            // rather than shared.
            CloneFields(Table);
        }

        public iMetaDataTable AliasedTable
        {
            get { return _table; }
        }

        public override iMetaDataTable Origin { get => _table; }

        private void CloneFields(iMetaDataTable table)
        {
            foreach (iMetaDataField fld in table)
            {
                iMetaDataField newfld = fld.Copy();
                this.Add(newfld);
            }
        }

        public override MetaDataIndexCollection Indexes
        {
            get
            {
                // Built once on first read and cached, so later changes to the original's indexes
                // are not reflected.
                if (_Indexes == null)
                {
                    _Indexes = new MetaDataIndexCollection();
                    foreach (iMetaDataIndex fidx in _table.Indexes)
                    {
                        iMetaDataIndex idx = new MetaDataIndex();
                        idx.Name = fidx.Name;
                        idx.Null = fidx.Null;
                        idx.Type = fidx.Type;
                        foreach (iMetaDataField flo in fidx.List)
                        {
                            // Each original index field is mapped to the copied field with the
                            // same Name; e.g. an index on Id in the original refers to this
                            // table's copy of Id. A field with no same-named copy is left out.
                            foreach (iMetaDataField fln in this)
                            {
                                if (fln.Name == flo.Name)
                                {
                                    idx.List.Add(fln);
                                }
                            }
                        }
                        _Indexes.Add(idx);
                    }
                }
                return _Indexes;
            } //get
        }

        #region private variables
        private iMetaDataTable      _table;
        private MetaDataIndexCollection _Indexes;
        #endregion
    }
}
