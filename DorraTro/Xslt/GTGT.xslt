<?xml version="1.0" encoding="UTF-8"?>
<!-- An invoice (HDon): its general data, seller, buyer, lines and totals. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="Common.xslt"/>

  <xsl:template match="/HDon">
    <xsl:variable name="tt" select="DLHDon/TTChung"/>
    <xsl:variable name="nd" select="DLHDon/NDHDon"/>
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="$tt/THDon"/>
      </xsl:call-template>
      <body>
        <h2><xsl:value-of select="$tt/THDon"/></h2>
        <p>
          Mẫu số: <xsl:value-of select="$tt/KHMSHDon"/> -
          Ký hiệu: <xsl:value-of select="$tt/KHHDon"/> -
          Số: <xsl:value-of select="$tt/SHDon"/><br/>
          Ngày lập: <xsl:value-of select="$tt/NLap"/> -
          Đơn vị tiền tệ: <xsl:value-of select="$tt/DVTTe"/><br/>
          Mã của cơ quan thuế: <xsl:value-of select="MCCQT"/>
        </p>
        <xsl:apply-templates select="$nd/NBan" mode="party">
          <xsl:with-param name="title">Người bán</xsl:with-param>
        </xsl:apply-templates>
        <xsl:apply-templates select="$nd/NMua" mode="party">
          <xsl:with-param name="title">Người mua</xsl:with-param>
        </xsl:apply-templates>
        <table>
          <tr><th>STT</th><th>Tên hàng hóa, dịch vụ</th><th>Đơn vị tính</th><th>Số lượng</th><th>Đơn giá</th><th>Thành tiền</th></tr>
          <xsl:for-each select="$nd/DSHHDVu/HHDVu">
            <tr>
              <td><xsl:value-of select="STT"/></td>
              <td><xsl:value-of select="THHDVu"/></td>
              <td><xsl:value-of select="DVTinh"/></td>
              <td><xsl:value-of select="SLuong"/></td>
              <td><xsl:value-of select="DGia"/></td>
              <td><xsl:value-of select="ThTien"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <p>
          Cộng tiền hàng: <xsl:value-of select="$nd/TToan/TgTCThue"/><br/>
          Tiền thuế: <xsl:value-of select="$nd/TToan/TgTThue"/><br/>
          Tổng tiền thanh toán: <xsl:value-of select="$nd/TToan/TgTTTBSo"/><br/>
          Bằng chữ: <xsl:value-of select="$nd/TToan/TgTTTBChu"/>
        </p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
