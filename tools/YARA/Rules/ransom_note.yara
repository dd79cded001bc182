rule Ransom_Note_Text
{
    meta:
        description = "Text of a typical ransom note: files encrypted, pay in bitcoin"
        author = "bridaRex anti-ransomware project"

    strings:
        $encrypted = "Your files have been encrypted" nocase ascii wide
        $bitcoin = "bitcoin" nocase ascii wide

    condition:
        all of them
}
