/*
 * Checks two metadata helpers that read mapping attributes. DataDictionary gathers a type's
 * FieldView annotations into ColumnInfo entries, which can be found by column or property name.
 * The enum extensions read EnumAttribute texts and persisted values. ProdutoPreco exists only for
 * these checks: it mixes a key without a view, a field with a view, and view-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Market.Lib.Persistence.Database.Engine;
using Market.Lib.Persistence.Database.Map;
using Xunit;

namespace Tests.Orm
{
    [TableAttribute("orm_tst", "produto_preco")]
    public class ProdutoPreco
    {
        /// <summary>
        /// This field has no FieldView, so the dictionary leaves it out.
        /// </summary>
        [Field(Name = "cd_produto", DataType = DataType.Integer, IsPK = true, Description = "Código")]
        public int Cd_produto { get; set; }
        /// <summary>
        /// The ColumnInfo takes its ToolTip from the Field's Description, and the test expects
        /// DataType.Decimal for this DmValor column.
        /// </summary>
        [Field(Name = "vl_preco", Domain = typeof(DmValor), Description = "Preço de venda"), FieldView(DisplayText = "Preço")]
        public float Vl_preco { get; set; }
        [FieldView(DisplayText = "Quantidade Total", DataType = DataType.Decimal, Description = "Soma")]
        public float Qt_total { get; set; }
        [FieldView(DisplayTextImp = "Obs.")]
        public string Ds_obs { get; set; }
    }

    public class MapHelpersTests
    {
        [Fact]
        public void DataDictionaryListsViewsByColumnOrProperty()
        {
            DataDictionary dictionary = new DataDictionary();
            dictionary.Add(typeof(ProdutoPreco));

            // A field without a view is left out; a field's view is listed once, under the column.
            Assert.Equal(3, dictionary.Count);
            Assert.Null(dictionary.GetColumnInfo("cd_produto"));
            ColumnInfo preco = dictionary.GetColumnInfo("vl_preco");
            // The property spelling returns the same ColumnInfo instance as the column name.
            Assert.Same(preco, dictionary.GetColumnInfo("Vl_preco"));
            Assert.Equal("Preço", preco.DisplayText);
            Assert.Equal("Preço de venda", preco.ToolTip);
            Assert.Equal(DataType.Decimal, preco.DataType);
            Assert.Equal(typeof(ProdutoPreco), preco.TypeObjOrigem);

            ColumnInfo total = dictionary.GetColumnInfo("Qt_total");
            Assert.Equal("Quantidade Total", total.DisplayText);
            Assert.Equal("Quantidade .", total.DisplayTextImp);
            Assert.Equal("Soma", total.ToolTip);
            Assert.Equal("Obs.", dictionary.GetColumnInfo("Ds_obs").DisplayTextImp);
        }

        [Fact]
        public void EnumHelperTextsPersistedValuesAndLists()
        {
            Assert.Equal("Devolução", TipoItem.Devolucao.GetDisplayText());
            Assert.Equal("Brinde", TipoItem.Brinde.GetDisplayText());
            Assert.Equal("D", TipoItem.Devolucao.GetPersistValue());
            // Brinde has no EnumAttribute, so its persisted value is the integer 3 rather than a
            // string.
            Assert.Equal(3, TipoItem.Brinde.GetPersistValue());

            Dictionary<Enum, EnumAttribute> list = typeof(TipoItem).ToList();
            Assert.Equal(4, list.Count);
            Assert.Equal("B", list[TipoItem.Bonificacao].Value);
            // Members without an attribute are still listed, with a null value.
            Assert.Null(list[TipoItem.Brinde]);

            List<EnumLookupBinding> lookup = typeof(TipoItem).ToLookupList();
            // The lookup values mix the string codes with the integer fallback, in declaration
            // order.
            Assert.Equal(new object[] { "V", "D", "B", 3 }, lookup.Select(b => b.Value));
            // Brinde's text falls back to the member name.
            Assert.Equal(new[] { "Venda", "Devolução", "Bonificação", "Brinde" }, lookup.Select(b => b.ToString()));
            Assert.Equal(TipoItem.Bonificacao, lookup[2].ValueEnum);
        }
    }
}
