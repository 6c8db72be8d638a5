using System;
using EaseTalk.Common;
using EaseTalk.Options;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The settings the option pages read and write, through their Params sections: kept per
    /// seller in the local store as synced options. Every test works under its own new shop.
    /// </summary>
    public class OptionsTests
    {
        private static string NewShop() => "opt-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void AddressCheckSettingsAreKeptPerSeller()
        {
            var seller = NewShop();
            var other = NewShop();
            Assert.False(Params.Hedui.IsSendMode(seller));
            Assert.True(Params.Hedui.IsTipAddrDiff(seller));
            Assert.Equal(Params.Hedui.SkuAppendInfoEnum.GoodsUrl, Params.Hedui.GetSkuAdditType(seller));
            Assert.Equal(StaticValue.DefaultHeduiInitialWords, Params.Hedui.GetInitWords(seller));

            Params.Hedui.SetSendType(seller, true);
            Params.Hedui.SetAppendSKU(seller, true);
            Params.Hedui.SetTipAddrDiff(seller, false);
            Params.Hedui.SetSkuAppendinfoType(seller, Params.Hedui.SkuAppendInfoEnum.GoodsTitle);
            Params.Hedui.SetInitWords(seller, "请核对：");

            Assert.True(Params.Hedui.IsSendMode(seller));
            Assert.True(Params.Hedui.IsAppendSku(seller));
            Assert.False(Params.Hedui.IsTipAddrDiff(seller));
            Assert.Equal(Params.Hedui.SkuAppendInfoEnum.GoodsTitle, Params.Hedui.GetSkuAdditType(seller));
            Assert.Equal("请核对：", Params.Hedui.GetInitWords(seller));
            // Another shop keeps its defaults.
            Assert.False(Params.Hedui.IsSendMode(other));
            Assert.Equal(Params.Hedui.SkuAppendInfoEnum.GoodsUrl, Params.Hedui.GetSkuAdditType(other));
        }

        [Fact]
        public void MemoSettingsStartAtTheirDefaultsAndReadBack()
        {
            var seller = NewShop() + ":小林";
            Assert.Equal(Params.Memo.AppendTypeEnum.Replace, Params.Memo.GetAppendType(seller));
            Assert.Equal("小林", Params.Memo.SellerCode(seller));
            Assert.True(Params.Memo.AppendTime(seller));
            Assert.False(Params.Memo.AppendTag(seller));
            Assert.Equal(0, Params.Memo.MemoFlag(seller));
            Assert.True(Params.Memo.UploadMulti(seller));

            Params.Memo.SetAppendType(Params.Memo.AppendTypeEnum.Before, seller);
            Params.Memo.SellerCode(seller, "LX");
            Params.Memo.AppendTime(seller, false);
            Params.Memo.AppendTag(seller, true);
            Params.Memo.SaveFlag(seller, 4);
            Params.Memo.UploadMulti(seller, false);

            Assert.Equal(Params.Memo.AppendTypeEnum.Before, Params.Memo.GetAppendType(seller));
            Assert.Equal("LX", Params.Memo.SellerCode(seller));
            Assert.False(Params.Memo.AppendTime(seller));
            Assert.True(Params.Memo.AppendTag(seller));
            Assert.Equal(4, Params.Memo.MemoFlag(seller));
            Assert.False(Params.Memo.UploadMulti(seller));
        }

        [Fact]
        public void SubAccountReadsTheShopSettingUntilItStoresItsOwn()
        {
            var shop = NewShop();
            var agent = shop + ":agent";
            Assert.Equal(StaticValue.DefaultChaJianNoLogisPackTip, Params.ChaJian.GetNoLogisPackTip(agent));

            Params.ChaJian.SetSendType(shop, true);
            Params.ChaJian.SetInitWords(shop, "物流如下：");
            Assert.True(Params.ChaJian.IsSendMode(agent));
            Assert.Equal("物流如下：", Params.ChaJian.GetInitWords(agent));

            Params.ChaJian.SetSendType(agent, false);
            Assert.False(Params.ChaJian.IsSendMode(agent));
            Assert.True(Params.ChaJian.IsSendMode(shop));
        }
    }
}
