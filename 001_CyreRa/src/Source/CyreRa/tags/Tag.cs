/*
 * Holds one resolved tag: its key, its value, the resolver type as namespace, and an id that
 * TagProcessor assigns in resolve order. A null value means the tag was not resolved, and such a
 * tag is left out of the JSON.
 */
using System;

namespace CyreRa.tags
{
public class Tag
{
private String key;
private String value;
private String nameSpace;
private int id;

public String getKey() {
        return this.key;
    }

public void setKey(String key) {
        this.key = key;
    }

public String getValue() {
        return this.value;
    }

public void setValue(String value) {
        this.value = value;
    }

public String getNameSpace() {
        return this.nameSpace;
    }

public void setNameSpace(String nameSpace) {
        this.nameSpace = nameSpace;
    }

public int getId() {
        return this.id;
    }

public void setId(int id) {
        this.id = id;
    }

public override String ToString() {
        return "Tag [key = " + this.key + ", value = " + this.value + ", namespace = " + this.nameSpace + ", id = " + this.id + "]";
    }
}
}
